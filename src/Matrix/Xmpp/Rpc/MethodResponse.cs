namespace Matrix.Xmpp.Rpc
{
    /// <summary>
    /// An XML-RPC method response: its parameters, or a fault.
    /// </summary>
    public class MethodResponse : XmlRpcBase
    {
    }
}
