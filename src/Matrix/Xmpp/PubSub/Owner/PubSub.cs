using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    public class PubSub : XmppXElement
    {
    }
}
