/*
 * Exposes the "node" attribute as Node and lists the Subscription children; GetSubscriptions
 * returns Elements<Subscription> directly, with no copy into an array.
 */
using System.Collections.Generic;
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    /// <summary>
    /// Every subscription to a node.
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
