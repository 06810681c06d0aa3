/*
 * Declares RpcBase64Element, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

public class RpcBase64Element : XmppXElement
{
}
