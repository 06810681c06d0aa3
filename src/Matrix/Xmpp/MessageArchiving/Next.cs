/*
 * Declares Next, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.MessageArchiving
{
    public class Next : XmppXElement
    {
    }
}
