/*
 * Declares PayloadType, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Jingle.Apps.Rtp
{
    public class PayloadType : XmppXElement
    {
    }
}
