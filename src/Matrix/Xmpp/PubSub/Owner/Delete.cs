/*
 * Exposes the "node" attribute as Node; the element declares nothing else.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    /// <summary>
    /// Deletes a node.
    /// </summary>
    public class Delete : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }
    }
}
