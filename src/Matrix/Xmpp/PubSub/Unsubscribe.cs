using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    public class Unsubscribe : XmppXElement
    {
    }
}
