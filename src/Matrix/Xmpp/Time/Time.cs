/*
 * Declares Time, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Time
{
    public class Time : XmppXElement
    {
    }
}
