using Matrix.Xml;

namespace Matrix.Xmpp.Privacy
{
    public class Item : XmppXElement
    {
    }
}
