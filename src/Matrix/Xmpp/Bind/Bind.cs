/*
 * Resource and Jid child tags of a bind element; a null resource removes its tag, and the Jid
 * getter parses and prepares the tag text.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Bind
{
    public class Bind : XmppXElement
    {
        public string Resource
        {
            get { return GetTag("resource"); }
            set
            {
                if (value == null)
                    RemoveTag("resource");
                else
                    SetTag("resource", value);
            }
        }

        public Jid Jid
        {
            get { return HasTag("jid") ? new Jid(GetTag("jid")) : null; }
            set { SetTag("jid", value.ToString()); }
        }
    }
}
