using Matrix.Xml;

namespace Matrix.Xmpp.Muc.Owner
{
    public class OwnerQuery : XmppXElement
    {
    }
}
