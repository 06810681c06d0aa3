/*
 * Declares TransportRawUdp, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Jingle.Transports
{
    public class TransportRawUdp : XmppXElement
    {
    }
}
