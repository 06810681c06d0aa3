using Matrix.Xml;

namespace Matrix.Xmpp.Muc.Admin
{
    public class Item : XmppXElement
    {
    }
}
