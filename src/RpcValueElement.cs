/*
 * Declares RpcValueElement, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

public class RpcValueElement : XmppXElement
{
}
