using Matrix.Xml;

namespace Matrix.Xmpp.Rpc
{
    /// <summary>
    /// The XML-RPC query of an iq: it carries a method call or a method response.
    /// </summary>
    public class Rpc : XmppXElement
    {
        public MethodCall MethodCall
        {
            get { return Element<MethodCall>(); }
            set { Replace(value); }
        }

        public MethodResponse MethodResponse
        {
            get { return Element<MethodResponse>(); }
            set { Replace(value); }
        }
    }
}
