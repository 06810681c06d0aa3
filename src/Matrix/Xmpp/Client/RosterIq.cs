using System;
using System.ComponentModel;

using Matrix.Xmpp.Roster;

namespace Matrix.Xmpp.Client
{
	/// <summary>
	/// Represents the Roster Iq. 
    /// Description: The protocol documented by this schema is defined in RFC 3921: http://www.ietf.org/rfc/rfc3921.txt
	/// </summary>
	public class RosterIq : Iq
	{
		/// <summary>
		/// Constructs a new Roster Iq.
		/// </summary>
		public RosterIq()
		{
            // Every other constructor chains to this one, so each RosterIq starts with a generated
            // id and an empty Roster child.
            GenerateId();
            this.Roster = new Matrix.Xmpp.Roster.Roster();
		}

        public RosterIq(IqType type)
            : this()    
        {
            Type = type;
        }

		public RosterIq(Jid to)
			: this()
		{
            To = to;
		}

        /// <summary>
        /// The constructors build on one another: To, then From, then Type, then Id.
        /// </summary>
        public RosterIq(Jid to, Jid from)            
            : this(to)
        {
            From = from;
        }

		public RosterIq(Jid to, Jid from, IqType type)
            : this(to, from)
        {
            Type = type;
        }

        /// <summary>
        /// This sets base.Id last, which overwrites the id that GenerateId produced.
        /// </summary>
        public RosterIq(Jid to, Jid from, IqType type, string id)
			: this(to, from, type)
		{
            base.Id = id;
        }

		/// <summary>
		/// The child Roster element (http://www.ietf.org/rfc/rfc3921.txt).
		/// </summary>
		public Matrix.Xmpp.Roster.Roster Roster
		{
			// Returns null if the child has been removed; the setter replaces any existing Roster
			// child.
			get { return this.Element<Matrix.Xmpp.Roster.Roster>(); }
			set { this.Replace<Matrix.Xmpp.Roster.Roster>(value); }
		}
	}
}
