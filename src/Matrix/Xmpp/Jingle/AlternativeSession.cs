/*
 * Declares AlternativeSession, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Jingle
{
    public class AlternativeSession : XmppXElement
    {
    }
}
