using Matrix.Xml;

namespace Matrix.Xmpp.Disco
{
    public class Items : XmppXElement
    {
    }
}
