using Matrix.Xml;

namespace Matrix.Xmpp.Privacy
{
    public class Active : XmppXElement
    {
    }
}
