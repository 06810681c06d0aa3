/*
 * An XmppXElement subtype adding no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Bytestreams
{
    public class StreamhostUsed : XmppXElement
    {
    }
}
