using Matrix.Xml;

namespace Matrix.Xmpp.Nickname
{
    public class Nick : XmppXElement
    {
    }
}
