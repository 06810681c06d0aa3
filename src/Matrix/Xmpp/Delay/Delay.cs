using System;
using Matrix.Xml;
using Matrix.Util;

namespace Matrix.Xmpp.Delay
{
    public partial class Delay : XmppXElement
    {
        public Delay() { }

        public Delay(DateTime stamp): this()
        {
            Stamp = stamp;
        }


        public Delay(DateTime stamp, Jid from): this(stamp)
        {
            From = from;
        }

        /// <summary>
        /// Gets or sets the JID of the entity that originally sent the message, 
        /// or the JID of the room if the delayed message was sent at some earlier time by an entity within a multi-user chat room.
        /// </summary>
        public Jid From
        {
            // Returns null when the attribute is absent instead of parsing an empty value.
            get
            {
                if (HasAttribute(Uri.FROM))
                    return GetAttributeJid(Uri.FROM);
                return null;
            }
            // Assigning null throws, because ToString is called on the value.
            set { SetAttribute(Uri.FROM, value.ToString()); }
        }



        /// <summary>
        /// Stamp goes through Iso8601Date in both directions, so values round-trip in that one
        /// format.
        /// </summary>
        public DateTime Stamp
        {
            get { return Matrix.Util.Time.Iso8601Date(GetAttribute(Uri.STAMP)); }
            set { SetAttribute(Uri.STAMP, Matrix.Util.Time.Iso8601Date(value)); }
        }
    }
}
