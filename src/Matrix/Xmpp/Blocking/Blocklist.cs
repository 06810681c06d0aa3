/*
 * An XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Blocking
{
    public class Blocklist : XmppXElement
    {
    }
}
