using Matrix.Xml;

namespace Matrix.Xmpp.StreamInitiation
{
    public class SI : XmppXElement
    {
    }
}
