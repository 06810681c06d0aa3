/*
 * Declares Received, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Receipts
{
    public class Received : XmppXElement
    {
    }
}
