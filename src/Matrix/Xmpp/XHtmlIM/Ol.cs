/*
 * Declares Ol, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.XHtmlIM
{
    public class Ol : XmppXElement
    {
    }
}
