/*
 * Declares Private, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Private
{
    public class Private : XmppXElement
    {
    }
}
