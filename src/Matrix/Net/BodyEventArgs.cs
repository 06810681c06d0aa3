#region Using Directives

using System;
using System.Collections.Generic;
using Matrix.Xmpp.Bosh;

#endregion

namespace Matrix.Net
{
	/// <summary>
	/// Represents extended event args containing Body.
	/// </summary>
	public class BodyEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets the body of the request.
		/// </summary>
		/// <value>The body.</value>
		public Body Body { get; set; }
		/// <summary>
		/// Set only through SetWebRequestId, so code outside the assembly can read the id but not
		/// change it.
		/// </summary>
		private string m_WebrequestId;

		/// <summary>
		/// Gets the web request id.
		/// </summary>
		/// <value>The web request id.</value>
		public string WebRequestId
		{
			get { return this.m_WebrequestId; }
		}

		internal void SetWebRequestId(string webrequestId)
		{
			this.m_WebrequestId = webrequestId;
		}

		private List<string> m_StanzaIds;

		internal List<string> GetStanzaIds()
		{
			// Returns the stored list itself, not a copy; changes made by the caller are seen by
			// later readers. It is null until SetStanzaIds runs.
			return this.m_StanzaIds;
		}

		internal void SetStanzaIds(List<string> stanzaIds)
		{
			this.m_StanzaIds = stanzaIds;
		}
	}
}
