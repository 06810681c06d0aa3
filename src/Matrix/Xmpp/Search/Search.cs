/*
 * Search query element built on a base that adds result-set paging, data-form support and a typed
 * collection of SearchItem results. The instruction and field values are child tags read and
 * written by text.
 */
using Matrix.Xml;
using Matrix.Xmpp.Base;
namespace Matrix.Xmpp.Search{
	public class Search : XmppXElementWithResultSetAndXDataAndItemCollection<SearchItem>
	{
		public string Instructions
		{
			get
			{
				// GetTag returns the child's text; SetTag writes it under the looked-up tag name.
				return this.GetTag(StringLookup.ResolveString(674338099));
			}
			set
			{
				this.SetTag(StringLookup.ResolveString(674338099), value);
			}
		}
		/// <summary>
		/// First, Last, Nick and Email use the same lookup keys as the matching SearchItem
		/// properties, so a query and its results share tag names.
		/// </summary>
		public string First
		{
			get
			{
				return this.GetTag(StringLookup.ResolveString(674332807));
			}
			set
			{
				this.SetTag(StringLookup.ResolveString(674332807), value);
			}
		}
		public string Last
		{
			get
			{
				return this.GetTag(StringLookup.ResolveString(674338080));
			}
			set
			{
				this.SetTag(StringLookup.ResolveString(674338080), value);
			}
		}
		public string Nick
		{
			get
			{
				return this.GetTag(StringLookup.ResolveString(674363868));
			}
			set
			{
				this.SetTag(StringLookup.ResolveString(674363868), value);
			}
		}
		public string Email
		{
			get
			{
				return this.GetTag(StringLookup.ResolveString(674338013));
			}
			set
			{
				this.SetTag(StringLookup.ResolveString(674338013), value);
			}
		}
	}
}
