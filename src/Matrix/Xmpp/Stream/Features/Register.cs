/*
 * Declares Register, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Stream.Features
{
    public class Register : XmppXElement
    {
    }
}
