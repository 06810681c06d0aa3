using System.Collections.Generic;

namespace Matrix.Xmpp.Rpc
{
    /// <summary>
    /// The parameters of an XML-RPC call or response, and the items of an array.
    /// </summary>
    public class Parameters : List<object>
    {
    }

    /// <summary>
    /// An XML-RPC struct: its members by name.
    /// </summary>
    public class StructParameter : Dictionary<string, object>
    {
    }
}
