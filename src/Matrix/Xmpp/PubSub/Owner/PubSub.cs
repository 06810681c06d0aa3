using System.Xml.Linq;
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    /// <summary>
    /// The owner's pubsub request (or reply) element; it holds one of its children.
    /// </summary>
    public class PubSub : XmppXElement
    {
        public Configure Configure
        {
            get { return Element<Configure>(); }
            set { Replace(value); }
        }

        public Subscriptions Subscriptions
        {
            get { return Element<Subscriptions>(); }
            set { Replace(value); }
        }

        public Affiliations Affiliations
        {
            get { return Element<Affiliations>(); }
            set { Replace(value); }
        }

        public Delete Delete
        {
            get { return Element<Delete>(); }
            set { Replace(value); }
        }

        public Purge Purge
        {
            get { return Element<Purge>(); }
        }

        /// <summary>
        /// The request held; setting it replaces the children with a new, empty element of that
        /// kind (None leaves none), which the matching property then returns.
        /// </summary>
        public PubSubOwnerType Type
        {
            get
            {
                XmppXElement child = FirstXmppXElement;
                if (child is Configure) return PubSubOwnerType.Configure;
                if (child is Subscriptions) return PubSubOwnerType.Subscriptions;
                if (child is Affiliations) return PubSubOwnerType.Affiliations;
                if (child is Delete) return PubSubOwnerType.Delete;
                if (child is Purge) return PubSubOwnerType.Purge;
                return PubSubOwnerType.None;
            }
            set
            {
                Elements().Remove();
                switch (value)
                {
                    case PubSubOwnerType.Configure: Add(new Configure()); break;
                    case PubSubOwnerType.Subscriptions: Add(new Subscriptions()); break;
                    case PubSubOwnerType.Affiliations: Add(new Affiliations()); break;
                    case PubSubOwnerType.Delete: Add(new Delete()); break;
                    case PubSubOwnerType.Purge: Add(new Purge()); break;
                }
            }
        }
    }
}
