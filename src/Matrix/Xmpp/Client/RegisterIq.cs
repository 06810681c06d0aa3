using System;
using Matrix.Xmpp.Register;

namespace Matrix.Xmpp.Client
{
	/// <summary>
	/// Represents a Iq with the "Register" as defined in XEP-0077.
	/// Description:  The protocol documented by this schema is defined in XEP-0077: http://www.xmpp.org/extensions/xep-0077.html
	/// </summary>
	public class RegisterIq : Iq
	{
		/// <summary>
		/// Constructs a new RegisterIq.
		/// </summary>
		public RegisterIq()
		{
            // Every other constructor chains to this one, so each RegisterIq has an id and a
            // Register child.
            GenerateId();
            this.Register = new Matrix.Xmpp.Register.Register();
		}

        public RegisterIq(IqType type)
            : this()    
        {
            Type = type;
        }

        public RegisterIq(Jid to)
			: this()		
		{
            To = to;
		}

        /// <summary>
        /// The chain runs this(), then To, then From, then Type, then Id, with each constructor
        /// adding one field.
        /// </summary>
        public RegisterIq(Jid to, Jid from)
            : this(to)		
        {
            From = from;
        }

		public RegisterIq(Jid to, Jid from, IqType type)
            : this(to, from)		
        {
            Type = type;
        }

        /// <summary>
        /// The explicit id overrides the one that GenerateId produced, for example to answer a
        /// request under its own id.
        /// </summary>
        public RegisterIq(Jid to, Jid from, IqType type, string id)
			: this(to, from, type)	
		{
            Id = id;
        }

		/// <summary>
		/// The child Register element (http://www.xmpp.org/extensions/xep-0077.html#schemas-register).
		/// </summary>
		public Register.Register Register
		{
			// The setter replaces any existing Register child, so there is never more than one.
			get { return Element<Register.Register>(); }
			set { this.Replace<Register.Register>(value); }
		}
	}
}
