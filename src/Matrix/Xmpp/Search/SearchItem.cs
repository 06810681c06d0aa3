/*
 * One search result: a Jid attribute from the base class plus the same name and email child tags
 * that Search uses for its query fields.
 */
using Matrix.Xml;
using Matrix.Xmpp.Base;
namespace Matrix.Xmpp.Search{
	public class SearchItem : XmppXElementWithJidAttribute
	{
		public string First
		{
			get
			{
				// Each property reads and writes one child tag's text through the base class
				// helpers.
				return base.GetTag(StringLookup.ResolveString(674332807));
			}
			set
			{
				base.SetTag(StringLookup.ResolveString(674332807), value);
			}
		}
		public string Last
		{
			get
			{
				return base.GetTag(StringLookup.ResolveString(674338080));
			}
			set
			{
				base.SetTag(StringLookup.ResolveString(674338080), value);
			}
		}
		public string Nick
		{
			get
			{
				return base.GetTag(StringLookup.ResolveString(674363868));
			}
			set
			{
				base.SetTag(StringLookup.ResolveString(674363868), value);
			}
		}
		public string Email
		{
			get
			{
				return base.GetTag(StringLookup.ResolveString(674338013));
			}
			set
			{
				base.SetTag(StringLookup.ResolveString(674338013), value);
			}
		}
	}
}
