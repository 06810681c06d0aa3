/*
 * Declares Session, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.MessageArchiving
{
    public class Session : XmppXElement
    {
    }
}
