/*
 * Declares SubscribeOptions, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    public class SubscribeOptions : XmppXElement
    {
    }
}
