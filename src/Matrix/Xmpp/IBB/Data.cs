using Matrix.Xml;

namespace Matrix.Xmpp.IBB
{
    public class Data : XmppXElement
    {
    }
}
