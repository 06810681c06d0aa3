/*
 * Declares Reported, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.XData
{
    public class Reported : XmppXElement
    {
    }
}
