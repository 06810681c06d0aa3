using Matrix.Xml;

namespace Matrix.Xmpp.Disco
{
    /// <summary>
    /// One item of a disco#items result: an entity's Jid, with an optional node and name.
    /// </summary>
    public class Item : XmppXElement
    {
        public Jid Jid
        {
            get { return GetAttributeJid(Uri.JID); }
            set { SetAttribute(Uri.JID, value); }
        }

        public string Node
        {
            get { return GetAttribute(Uri.NODE); }
            set { SetAttribute(Uri.NODE, value); }
        }

        public new string Name
        {
            get { return GetAttribute(Uri.NAME); }
            set { SetAttribute(Uri.NAME, value); }
        }
    }
}
