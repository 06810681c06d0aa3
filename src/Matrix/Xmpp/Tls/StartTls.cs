/*
 * Declares StartTls, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Tls
{
    public class StartTls : XmppXElement
    {
    }
}
