using Matrix.Xml;

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>
    /// A status code of a room presence or message (XEP-0045, 15.6).
    /// </summary>
    public class Status : XmppXElement
    {
        public Status() { }

        public Status(int code) : this()
        {
            Code = code;
        }

        public int Code
        {
            get { return GetAttributeInt("code"); }
            set { SetAttribute("code", value); }
        }
    }
}
