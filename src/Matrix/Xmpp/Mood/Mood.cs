/*
 * Declares Mood, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Mood
{
    public class Mood : XmppXElement
    {
    }
}
