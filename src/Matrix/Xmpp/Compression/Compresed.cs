/*
 * Declares Compresed, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Compression
{
    public class Compresed : XmppXElement
    {
    }
}
