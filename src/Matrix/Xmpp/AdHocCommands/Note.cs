/*
 * Declares an element type that adds nothing to XmppXElement.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.AdHocCommands
{
    public class Note : XmppXElement
    {
    }
}
