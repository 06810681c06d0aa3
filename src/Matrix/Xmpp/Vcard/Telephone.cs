/*
 * Declares Telephone, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Vcard
{
    public class Telephone : XmppXElement
    {
    }
}
