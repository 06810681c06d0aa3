/*
 * Declares Tune, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Tune
{
    public class Tune : XmppXElement
    {
    }
}
