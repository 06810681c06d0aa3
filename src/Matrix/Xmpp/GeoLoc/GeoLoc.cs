/*
 * Declares GeoLoc, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.GeoLoc
{
    public class GeoLoc : XmppXElement
    {
    }
}
