/*
 * Declares Success, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Sasl
{
    public class Success : XmppXElement
    {
    }
}
