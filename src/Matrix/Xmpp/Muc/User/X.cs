using Matrix.Xml;

namespace Matrix.Xmpp.Muc.User
{
    public class X : XmppXElement
    {
    }
}
