/*
 * Adds no members to XmppXElement; the base constructor names it.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Chatstates
{
    public class Active : XmppXElement
    {
    }
}
