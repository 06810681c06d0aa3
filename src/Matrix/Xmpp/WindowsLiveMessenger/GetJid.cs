/*
 * Reads and writes a Jid string as a tag value through GetTag and SetTag.
 */
namespace Matrix.Xmpp.WindowsLiveMessenger
{	
	public class GetJid : Matrix.Xml.XmppXElement
	{
		public string Jid
		{
			get { return this.GetTag(StringLookup.ResolveString(674336511)); }
			set { this.SetTag(StringLookup.ResolveString(674336511), value); }
		}				
	}
}
