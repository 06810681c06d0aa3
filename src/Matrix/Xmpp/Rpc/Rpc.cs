using Matrix.Xml;

namespace Matrix.Xmpp.Rpc
{
    public class Rpc : XmppXElement
    {
    }
}
