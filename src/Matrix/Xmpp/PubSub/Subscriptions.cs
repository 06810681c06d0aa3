using System.Collections.Generic;
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// The subscriptions of the requesting entity, to one node or (without a node) to all.
    /// </summary>
    public class Subscriptions : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }

        public IEnumerable<Subscription> GetSubscriptions()
        {
            return Elements<Subscription>();
        }
    }
}
