using System;
using Matrix.Xml;
using Matrix.Util;

namespace Matrix.Xmpp.Delay
{
    public partial class XDelay : XmppXElement
    {
        public XDelay() { }

        public XDelay(DateTime stamp): this()
        {
            Stamp = stamp;
        }


        public XDelay(DateTime stamp, Jid from): this(stamp)
        {
            From = from;
        }

        /// <summary>
        /// Gets or sets the JID of the entity that originally sent the message, 
        /// or the JID of the room if the delayed message was sent at some earlier time by an entity within a multi-user chat room.
        /// </summary>
        public Jid From
        {
            // Unlike Delay.From, this has no presence check before reading the attribute.
            get { return GetAttributeJid(Uri.FROM); }
            set { SetAttribute(Uri.FROM, value); }
        }



        /// <summary>
        /// Stamp goes through Iso8601Date in both directions, as Delay's does.
        /// </summary>
        public DateTime Stamp
        {
            get { return Matrix.Util.Time.Iso8601Date(GetAttribute(Uri.STAMP)); }
            set { SetAttribute(Uri.STAMP, Matrix.Util.Time.Iso8601Date(value)); }
        }
    }
}
