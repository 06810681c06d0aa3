/*
 * Declares SeeOtherHost, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Stream.Errors
{
    public class SeeOtherHost : XmppXElement
    {
    }
}
