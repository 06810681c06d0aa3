/*
 * Declares Last, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Last
{
    public class Last : XmppXElement
    {
    }
}
