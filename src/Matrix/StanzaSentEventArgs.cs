using System;

using Matrix.Xml;

namespace Matrix
{
	
	/// <summary>
	/// StanzaSentEventArgs Event args. Contains the Id of the sent stanza.
	/// </summary>
	public class StanzaSentEventArgs : EventArgs
	{
		readonly string id;

		/// <summary>
		/// Internal, so only this library raises it. The id cannot change after construction.
		/// </summary>
		internal StanzaSentEventArgs(string id)
		{
			this.id = id;
		}

		/// <summary>
		/// The id of the sent Stanza.
		/// </summary>
		public string Id
		{
			get { return id; }
		}
	}
}
