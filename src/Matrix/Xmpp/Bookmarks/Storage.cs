/*
 * Declares an element type with no members beyond its base.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Bookmarks
{
    public class Storage : XmppXElement
    {
    }
}
