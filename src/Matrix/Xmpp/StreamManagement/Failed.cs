/*
 * Declares Failed, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.StreamManagement
{
    public class Failed : XmppXElement
    {
    }
}
