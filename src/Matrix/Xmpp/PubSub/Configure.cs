using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    public class Configure : XmppXElement
    {
    }
}
