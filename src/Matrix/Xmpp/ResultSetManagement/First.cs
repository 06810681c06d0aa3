/*
 * Declares First, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.ResultSetManagement
{
    public class First : XmppXElement
    {
    }
}
