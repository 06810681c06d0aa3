using Matrix.Xml;

namespace Matrix.Xmpp.Bosh
{
    public class Body : XmppXElement
    {
    }
}
