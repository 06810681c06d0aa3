using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    public class Item : XmppXElement
    {
    }
}
