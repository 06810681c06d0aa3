using Matrix.Xml;

namespace Matrix.Xmpp.IBB
{
    /// <summary>
    /// One base64 block of an in-band bytestream, numbered by its sequence; the text is the data.
    /// </summary>
    public class Data : XmppXElement
    {
        public string Sid
        {
            get { return GetAttribute("sid"); }
            set { SetAttribute("sid", value); }
        }

        public int Sequence
        {
            get { return GetAttributeInt("seq"); }
            set { SetAttribute("seq", value); }
        }
    }
}
