namespace Matrix.Xmpp.Rpc
{
    /// <summary>
    /// An XML-RPC method call: the method's name and its parameters.
    /// </summary>
    public class MethodCall : XmlRpcBase
    {
        public string MethodName
        {
            get { return GetTag("methodName"); }
            set { SetTag("methodName", value); }
        }
    }
}
