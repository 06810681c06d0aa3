/*
 * Declares Ping, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Ping
{
    public class Ping : XmppXElement
    {
    }
}
