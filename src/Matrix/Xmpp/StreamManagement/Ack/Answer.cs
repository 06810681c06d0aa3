using Matrix.Xml;

namespace Matrix.Xmpp.StreamManagement.Ack
{
    /// <summary>
    /// An acknowledgement: the count of stanzas the sender has handled.
    /// </summary>
    public class Answer : XmppXElement
    {
        public int LastHandledStanza
        {
            get { return GetAttributeInt("h"); }
            set { SetAttribute("h", value); }
        }
    }
}
