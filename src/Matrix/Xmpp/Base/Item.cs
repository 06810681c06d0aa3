using Matrix.Xml;

namespace Matrix.Xmpp.Base
{
    /// <summary>
    /// An item with a jid and a name attribute.
    /// </summary>
    public abstract class Item : XmppXElement
    {
        public Jid Jid
        {
            get { return GetAttributeJid("jid"); }
            set { SetAttribute("jid", value); }
        }

        public new string Name
        {
            get { return GetAttribute("name"); }
            set { SetAttribute("name", value); }
        }
    }
}
