/*
 * Adds no members; all behaviour comes from XmppXElement.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Bytestreams
{
    public class Bytestream : XmppXElement
    {
    }
}
