/*
 * Base for XML-RPC elements: parameters are read through XmlRpcParser and written through
 * XmlRpcSerializer.
 */
using Matrix.Xml;
namespace Matrix.Xmpp.Rpc{
	public abstract class XmlRpcBase : XmppXElement
	{
		public Parameters GetParameters()
		{
			return XmlRpcParser.ParseParams(this);
		}
		public void SetParameters(Parameters @params)
		{
			// Existing RpcStructElement children are removed first, so a second call replaces the
			// parameters instead of adding a second set.
			RemoveAll<RpcStructElement>();
			Add(XmlRpcSerializer.ToXElement(@params));
		}
	}
}
