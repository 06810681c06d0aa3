/*
 * Gives typed access to four children of an event element. Each property reads its child with
 * Element<T> for its own type and writes it with Replace, so all four follow one pattern and a new
 * child type is added the same way.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    /// <summary>
    /// A notification from a pubsub service, carried by a message.
    /// </summary>
    public class Event : XmppXElement
    {
        public Items Items
        {
            get { return Element<Items>(); }
            set { Replace(value); }
        }

        public Purge Purge
        {
            get { return Element<Purge>(); }
            set { Replace(value); }
        }

        public Delete Delete
        {
            get { return Element<Delete>(); }
            set { Replace(value); }
        }

        public Configuration Configuration
        {
            get { return Element<Configuration>(); }
            set { Replace(value); }
        }
    }
}
