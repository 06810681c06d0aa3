using Matrix.Xml;
using Matrix.Xmpp.PubSub;

namespace Matrix.Xmpp.Base
{
	/// <summary>
	/// For use within other subscriptions managers.
	/// </summary>
	public abstract class Subscription : XmppXElement
	{
		#region << Properties >>
		/// <summary>
		/// The Jabber ID of the owner.
		/// </summary>
		public Jid Jid 
		{ 
			get { return GetAttributeJid("jid"); }
			set { SetAttribute("jid", value); }
		}

		/// <summary>
		/// The id of the subscription.
		/// </summary>
		public string Id 
		{
            // Stored in the "subid" attribute, not "id".
            get { return GetAttribute("subid"); }
            set { SetAttribute("subid", value); }
		}

		/// <summary>
		/// The state of the subscription.
		/// </summary>
		public SubscriptionState SubscriptionState 
		{
            get { return GetAttributeEnum<SubscriptionState>("subscription"); }
            // The enum member name is written in lower case. The getter relies on GetAttributeEnum
            // to map that text back to the member.
            set { SetAttribute("subscription", value.ToString().ToLower()); }
		}
		#endregion
	}
}
