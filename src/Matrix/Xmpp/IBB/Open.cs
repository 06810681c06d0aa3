using Matrix.Xml;

namespace Matrix.Xmpp.IBB
{
    /// <summary>
    /// Opens an in-band bytestream (XEP-0047): session id, block size and carrier stanza.
    /// </summary>
    public class Open : XmppXElement
    {
        public string Sid
        {
            get { return GetAttribute("sid"); }
            set { SetAttribute("sid", value); }
        }

        public int BlockSize
        {
            get { return GetAttributeInt("block-size"); }
            set { SetAttribute("block-size", value); }
        }

        public StanzaType Stanza
        {
            get { return GetAttributeEnum<StanzaType>("stanza"); }
            set { SetAttribute("stanza", value.ToString().ToLower()); }
        }
    }
}
