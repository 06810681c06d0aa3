using Matrix.Xml;

namespace Matrix.Xmpp.Base
{
    /// <summary>
    /// An element with to and from addresses.
    /// </summary>
    public class XmppXElementWithAddress : XmppXElement
    {
        public Jid To
        {
            get { return GetAttributeJid("to"); }
            set { SetAttribute("to", value); }
        }

        public Jid From
        {
            get { return GetAttributeJid("from"); }
            set { SetAttribute("from", value); }
        }
    }
}
