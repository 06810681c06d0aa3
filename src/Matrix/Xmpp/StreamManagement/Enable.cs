/*
 * Declares Enable, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.StreamManagement
{
    public class Enable : XmppXElement
    {
    }
}
