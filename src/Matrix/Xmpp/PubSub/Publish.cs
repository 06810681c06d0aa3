/*
 * Exposes the "node" attribute as Node, and appends one Item child for each AddItem call.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// Publishes items to a node.
    /// </summary>
    public class Publish : XmppXElement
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
