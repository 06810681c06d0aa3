using Matrix.Xml;

namespace Matrix.Xmpp.IBB
{
    /// <summary>
    /// Closes the in-band bytestream with the given session id.
    /// </summary>
    public class Close : XmppXElement
    {
        public string Sid
        {
            get { return GetAttribute("sid"); }
            set { SetAttribute("sid", value); }
        }
    }
}
