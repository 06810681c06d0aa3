/*
 * Declares Addresses, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.ExtendedStanzaAddressing
{
    public class Addresses : XmppXElement
    {
    }
}
