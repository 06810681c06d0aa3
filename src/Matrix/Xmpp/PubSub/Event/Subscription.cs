/*
 * Declares Subscription, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    public class Subscription : XmppXElement
    {
    }
}
