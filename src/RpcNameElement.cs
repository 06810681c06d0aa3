/*
 * Declares RpcNameElement, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

public class RpcNameElement : XmppXElement
{
}
