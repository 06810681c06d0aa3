using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    public class Items : XmppXElement
    {
    }
}
