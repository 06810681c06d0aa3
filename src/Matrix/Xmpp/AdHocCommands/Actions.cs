/*
 * Adds no members to XmppXElement; the base constructor supplies its name.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.AdHocCommands
{
    public class Actions : XmppXElement
    {
    }
}
