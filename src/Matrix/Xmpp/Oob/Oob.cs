/*
 * Declares Oob, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Oob
{
    public class Oob : XmppXElement
    {
    }
}
