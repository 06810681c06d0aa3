using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    public class Subscription : XmppXElement
    {
    }
}
