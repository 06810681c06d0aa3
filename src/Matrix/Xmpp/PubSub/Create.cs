using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// Creates a node; without a node name the service picks one (an instant node).
    /// </summary>
    public class Create : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }
    }
}
