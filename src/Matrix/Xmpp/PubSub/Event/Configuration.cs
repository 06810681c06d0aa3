using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    /// <summary>
    /// The node's configuration changed; it may carry the new form.
    /// </summary>
    public class Configuration : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }
    }
}
