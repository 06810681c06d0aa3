/*
 * Declares an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Chatstates
{
    public class Paused : XmppXElement
    {
    }
}
