/*
 * Adds no members; everything comes from the XmppXElement base.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Attention
{
    public class Attention : XmppXElement
    {
    }
}
