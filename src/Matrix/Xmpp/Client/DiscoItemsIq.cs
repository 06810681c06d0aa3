using System;

using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Disco;


namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// <see cref="Items"/> is used to get the items associated with an
    /// entity (disco#items).
    /// </summary>
    public class DiscoItemsIq : Iq
    {
        public DiscoItemsIq()
        {
            // Every constructor chains to this one, so each request gets an id and an empty
            // disco#items child.
            GenerateId();
            Items = new Disco.Items();
        }

        public DiscoItemsIq(IqType type)
            : this()
        {
            // Setting Type after the chained constructor overrides any default type of the base
            // Iq.
            this.Type = type;
        }

        public DiscoItemsIq(Jid to)
            : this()
        {
            this.To = to;
        }

        public DiscoItemsIq(Jid to, Jid from)
            : this(to)
        {
            this.From = from;
        }

        public DiscoItemsIq(Jid to, Jid from, IqType type)
            : this(to, from)
        {
            this.Type = type;
        }

        /// <summary>
        /// Gets or sets the disco#items element.
        /// </summary>
        public Disco.Items Items
        {
            get { return Element<Disco.Items>(); }
            // Replace swaps any existing disco#items child, so the element keeps at most one.
            set { Replace<Disco.Items>(value); }
        }
    }
}
