/*
 * Adds nothing to XmppXElement; the base constructor supplies its name.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Bookmarks
{
    public class Conference : XmppXElement
    {
    }
}
