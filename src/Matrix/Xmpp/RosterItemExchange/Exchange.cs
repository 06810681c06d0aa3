using Matrix.Xml;

namespace Matrix.Xmpp.RosterItemExchange
{
    public class Exchange : XmppXElement
    {
    }
}
