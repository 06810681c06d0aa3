/*
 * An empty XmppXElement subtype, named by the base constructor.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Auth
{
    public class Auth : XmppXElement
    {
    }
}
