using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    /// <summary>
    /// Published items (Item) or retracted ones (Retract) of a node.
    /// </summary>
    public class Items : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }
    }
}
