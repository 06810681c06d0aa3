/*
 * Declares Address, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.ExtendedStanzaAddressing
{
    public class Address : XmppXElement
    {
    }
}
