/*
 * An XmppXElement subtype without members; its name comes from the base constructor.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.AdHocCommands
{
    public class Command : XmppXElement
    {
    }
}
