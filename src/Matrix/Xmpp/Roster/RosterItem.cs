using Matrix.Xml;

namespace Matrix.Xmpp.Roster
{
    public class RosterItem : XmppXElement
    {
    }
}
