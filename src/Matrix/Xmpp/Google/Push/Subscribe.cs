/*
 * Declares Subscribe, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Google.Push
{
    public class Subscribe : XmppXElement
    {
    }
}
