using System;

using Matrix.Xml;

namespace Matrix
{
	#region StanzaEventArgs class
	/// <summary>
	/// Event args used for xml stanza events.
	/// </summary>
	public class StanzaEventArgs : EventArgs
	{
		Matrix.Xml.XmppXElement xmppXElement = null;

		/// <summary>
		/// The stanza is stored as given, null included.
		/// </summary>
		public StanzaEventArgs(Matrix.Xml.XmppXElement stanza)
		{
			this.Stanza = stanza;
		}

		/// <summary>
		/// State goes to the base type, and this class keeps no copy of it.
		/// </summary>
		public StanzaEventArgs(Matrix.Xml.XmppXElement stanza, Object state) : base(state)
		{
			this.Stanza = stanza;
		}

		/// <summary>
		/// XMLStanza
		/// </summary>
		public Matrix.Xml.XmppXElement Stanza
		{
			get { return this.xmppXElement; }
			set { this.xmppXElement = value; }
		}
	}


	#endregion
}
