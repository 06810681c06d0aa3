using Matrix.Xml;

namespace Matrix.Xmpp.Base
{
    /// <summary>
    /// An element with a jid attribute.
    /// </summary>
    public class XmppXElementWithJidAttribute : XmppXElement
    {
        public Jid Jid
        {
            get { return GetAttributeJid("jid"); }
            set { SetAttribute("jid", value); }
        }
    }
}
