/*
 * Exposes the "node" attribute as Node and the "jid" attribute as Jid; the jid is read back
 * through GetAttributeJid, so callers get a Jid rather than a string.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// Subscribes a jid to a node.
    /// </summary>
    public class Subscribe : XmppXElement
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
    }
}
