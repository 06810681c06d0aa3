using System;


namespace Matrix.Xmpp.Client
{
	/// <summary>
	/// Owner PubSub Iq
	/// </summary>
	public class PubSubOwnerIq : Iq
	{
        /// <summary>
        /// Generates an id and attaches an empty owner PubSub child, so builders can fill iq.PubSub
        /// directly.
        /// </summary>
        public PubSubOwnerIq()
        {
            GenerateId();
            this.PubSub = new Matrix.Xmpp.PubSub.Owner.PubSub();
        }

		/// <summary>
		///	The child PubSubOwner element.
		/// </summary>
		public Matrix.Xmpp.PubSub.Owner.PubSub PubSub
		{
			// Returns null if the child has been removed; the setter replaces any existing child.
			get { return Element<Matrix.Xmpp.PubSub.Owner.PubSub>(); }
			set { this.Replace<Matrix.Xmpp.PubSub.Owner.PubSub>(value); }
		}
	}
}
