/*
 * Declares Set, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.ResultSetManagement
{
    public class Set : XmppXElement
    {
    }
}
