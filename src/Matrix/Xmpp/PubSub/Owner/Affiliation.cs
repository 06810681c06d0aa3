using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    public class Affiliation : XmppXElement
    {
    }
}
