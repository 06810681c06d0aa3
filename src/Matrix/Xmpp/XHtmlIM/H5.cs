/*
 * Declares H5, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.XHtmlIM
{
    public class H5 : XmppXElement
    {
    }
}
