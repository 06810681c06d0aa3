using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// Ends a subscription of a jid to a node, named by its subscription id when it has several.
    /// </summary>
    public class Unsubscribe : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }

        public Jid Jid
        {
            get { return GetAttributeJid("jid"); }
            set { SetAttribute("jid", value); }
        }

        public string SubId
        {
            get { return GetAttribute("subid"); }
            set { SetAttribute("subid", value); }
        }
    }
}
