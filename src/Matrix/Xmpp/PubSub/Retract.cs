using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// Removes the items named by their ids from a node.
    /// </summary>
    public class Retract : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }

        public void AddItem(Item item)
        {
            Add(item);
        }
    }
}
