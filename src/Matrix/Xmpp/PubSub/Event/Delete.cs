using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    /// <summary>
    /// The node was deleted.
    /// </summary>
    public class Delete : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }
    }
}
