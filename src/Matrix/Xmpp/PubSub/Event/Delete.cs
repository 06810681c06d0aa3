using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    public class Delete : XmppXElement
    {
    }
}
