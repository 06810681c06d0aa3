using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    public class Retract : XmppXElement
    {
    }
}
