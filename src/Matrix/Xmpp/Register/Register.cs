using Matrix.Xml;

namespace Matrix.Xmpp.Register
{
    public class Register : XmppXElement
    {
    }
}
