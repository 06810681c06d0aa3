using System;
using System.ComponentModel;

namespace Matrix.Xmpp.Client
{
	/// <summary>
	/// Represents the PubSub Iq.
	/// Description: The protocol documented by this schema is defined in XEP-0060: http://www.xmpp.org/extensions/xep-0060.html
	/// </summary>
	public class PubSubIq : Iq
	{
		/// <summary>
		/// Constructs a new PubSub Iq.
		/// </summary>
		public PubSubIq()
		{
			// Every instance gets a fresh id and an empty PubSub child, so the PubSub property
			// never returns null on a newly constructed iq.
			GenerateId();
			this.PubSub = new Matrix.Xmpp.PubSub.PubSub();
		}

		/// <summary>
		///	The PubSub (http://www.xmpp.org/extensions/xep-0060.html#schemas-pubsub) child element.
		/// </summary>
		public Matrix.Xmpp.PubSub.PubSub PubSub
		{
			// Reads the first child of this type, or null if it has been removed; the setter swaps
			// out any existing child, so only one is ever present.
			get { return this.Element<Matrix.Xmpp.PubSub.PubSub>(); }
			set { this.Replace<Matrix.Xmpp.PubSub.PubSub>(value); }
		}
	}
}
