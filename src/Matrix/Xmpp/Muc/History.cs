using Matrix.Xml;

namespace Matrix.Xmpp.Muc
{
    public class History : XmppXElement
    {
    }
}
