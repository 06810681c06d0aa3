/*
 * Declares Address, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Vcard
{
    public class Address : XmppXElement
    {
    }
}
