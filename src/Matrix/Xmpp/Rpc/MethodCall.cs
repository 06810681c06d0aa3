using Matrix.Xml;

namespace Matrix.Xmpp.Rpc
{
    public class MethodCall : XmppXElement
    {
    }
}
