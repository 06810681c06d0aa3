using System;

namespace Matrix.Xmpp.Client
{
	/// <summary>
	/// Payload for a received request/response stanza; handlers set Handled to stop further
	/// processing.
	/// </summary>
	public class IqEventArgs : EventArgs
	{
		private Iq iq;
		private bool handled;

		/// <summary>
		/// Initializes a new instance of the <see cref="IqEventArgs"/> class.
		/// </summary>
		public IqEventArgs(Iq iq)			
		{
			this.Iq = iq;
		}

		///<summary>
		/// Creates a new <see cref="IqEventArgs"/> instance.
		///</summary>
		public IqEventArgs(Iq iq, object state) : base(state)
		{
			this.Iq = iq;
		}
		
		/// <summary>
		/// The <see cref="Iq"/> element for this callback.
		/// </summary>
		public Iq Iq
		{
			get { return iq; }
			set { iq = value; }
		}
		
		/// <summary>
		/// True if the event has been handled.
		/// </summary>
		public bool Handled
		{
			get { return handled; }
			set { handled = value; }
		}
		
		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the same Iq instance but gets its own
		/// Handled flag.
		/// </summary>
		internal IqEventArgs Clone()
		{					
			return (IqEventArgs) this.MemberwiseClone();
		}		
	}
}
