using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    public class Subscriptions : XmppXElement
    {
    }
}
