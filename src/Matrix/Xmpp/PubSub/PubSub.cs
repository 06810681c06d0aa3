/*
 * Gives typed access to the children of a pubsub element. Every property reads the child of its
 * type with Element<T> and writes it with Replace, so the properties differ only in the type they
 * name.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// The pubsub request (or reply) element; it holds one of its children.
    /// </summary>
    public class PubSub : XmppXElement
    {
        public Create Create
        {
            get { return Element<Create>(); }
            set { Replace(value); }
        }

        public Configure Configure
        {
            get { return Element<Configure>(); }
            set { Replace(value); }
        }

        public Subscribe Subscribe
        {
            get { return Element<Subscribe>(); }
            set { Replace(value); }
        }

        public Unsubscribe Unsubscribe
        {
            get { return Element<Unsubscribe>(); }
            set { Replace(value); }
        }

        public Subscription Subscription
        {
            get { return Element<Subscription>(); }
            set { Replace(value); }
        }

        /// <summary>
        /// Unqualified names such as Subscriptions and Retract resolve through this namespace and
        /// its enclosing ones, never to the types in PubSub.Owner or PubSub.Event, which C# does
        /// not search without a using.
        /// </summary>
        public Subscriptions Subscriptions
        {
            get { return Element<Subscriptions>(); }
            set { Replace(value); }
        }

        public Publish Publish
        {
            get { return Element<Publish>(); }
            set { Replace(value); }
        }

        public Retract Retract
        {
            get { return Element<Retract>(); }
            set { Replace(value); }
        }
    }
}
