/*
 * Declares Reason, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Jingle
{
    public class Reason : XmppXElement
    {
    }
}
