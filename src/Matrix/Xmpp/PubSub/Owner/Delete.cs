using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    public class Delete : XmppXElement
    {
    }
}
