using System;
using System.ComponentModel;
using Matrix.Xmpp.Privacy;

namespace Matrix.Xmpp.Client
{
	/// <summary>
	/// Class to manage privacy lists.
	/// </summary>
	[ToolboxItem(true)]
	public class PrivacyManager : Matrix.Xmpp.Base.Manager
	{
		#region << Constructors >>
		/// <summary>
		/// Initialize a new instance of the PrivacyManager class.
		/// </summary>
		/// <param name="xmppClient">The XmppClient to use.</param>
		public PrivacyManager(XmppClient xmppClient)
		{
			XmppClient = xmppClient;
		}
		#endregion

		#region Client action methods
		/// <summary>
		/// Retrieves a list of privacy list names from this feature.
		/// </summary>
		public void GetLists()
		{
			GetLists(null, null);
		}
		/// <summary>
		/// Retrieves a list of privacy list names from this feature.
		/// </summary>
		public void GetLists(EventHandler<IqEventArgs> cb)
		{
			GetLists(cb, null);
		}
		/// <summary>
		/// Retrieves a list of privacy list names from this feature.
		/// </summary>
		public void GetLists(EventHandler<IqEventArgs> cb, object state)
		{
			// A null callback is passed on to IqFilter unchanged, so the request is still sent
			// and the reply goes unhandled here.
			XmppClient.IqFilter.SendIq(getListsRequestIQ(), cb, state);
		}

		private Iq getListsRequestIQ()
		{
			// A get request with an empty privacy element asks the server for the names of all
			// lists.
			PrivacyIq iq = new PrivacyIq();
			iq.Type = IqType.Get;
			
			return iq;
		}

		/// <summary>
		/// Retrieves a specific list of privacy list names from this feature.
		/// </summary>
		public void GetList(string name)
		{
			GetList(name, null, null);
		}
		
		/// <summary>
		/// Retrieves a specific list of privacy list names from this feature.
		/// </summary>
		public void GetList(string name, EventHandler<IqEventArgs> cb)
		{
			GetList(name, cb, null);
		}

		/// <summary>
		/// Retrieves a specific list of privacy list names from this feature.
		/// </summary>
		public void GetList(string name, EventHandler<IqEventArgs> cb, object state)
		{
			XmppClient.IqFilter.SendIq(getGetListRequestIQ(name), cb, state);
		}

		private Iq getGetListRequestIQ(string name)
		{
			PrivacyIq iq = new PrivacyIq() { Type = IqType.Get };
			
			// Naming a single list in a get asks for that list's items, not only its name.
			iq.Privacy.AddList(new List(name));

			return iq;
		}

		/// <summary>
		/// Mark the list specified as active.
		/// </summary>
		public void SetActiveList(string name)
		{
			SetActiveList(name, null, null);
		}

		/// <summary>
		/// Mark the list specified as active.
		/// </summary>
		public void SetActiveList(string name, EventHandler<IqEventArgs> cb)
		{
			SetActiveList(name, cb, null);
		}

		/// <summary>
		/// Mark the list specified as active.
		/// </summary>
		public void SetActiveList(string name, EventHandler<IqEventArgs> cb, object state)
		{
			XmppClient.IqFilter.SendIq(getSetActiveListRequestIQ(name), cb, state);
		}

		private Iq getSetActiveListRequestIQ(string name)
		{
			PrivacyIq iq = new PrivacyIq() { Type = IqType.Set };
			// A named Active element selects that list for this session only.
			iq.Privacy.Active = new Active() {Name = name};
			return iq;
		}

		/// <summary>
		/// Mark the list specified as default.
		/// </summary>
		public void SetDefaultList(string name)
		{
			SetDefaultList(name, null, null);
		}

		/// <summary>
		/// Mark the list specified as default.
		/// </summary>
		public void SetDefaultList(string name, EventHandler<IqEventArgs> cb)
		{
			SetDefaultList(name, cb, null);
		}

		/// <summary>
		/// Mark the list specified as default.
		/// </summary>
		public void SetDefaultList(string name, EventHandler<IqEventArgs> cb, object state)
		{
			XmppClient.IqFilter.SendIq(getSetDefaultListRequestIQ(name), cb, state);
		}

		private Iq getSetDefaultListRequestIQ(string name)
		{
			PrivacyIq iq = new PrivacyIq() { Type = IqType.Set };
			// Default sets the list that applies when a session has no active list.
			iq.Privacy.Default = new Default() { Name = name };
			return iq;
		}

		/// <summary>
		/// Remove the active list for this session.
		/// </summary>
		public void DeclineActiveList(string name)
		{
			DeclineActiveList(name, null, null);
		}

		/// <summary>
		/// Remove the active list for this session.
		/// </summary>
		public void DeclineActiveList(string name, EventHandler<IqEventArgs> cb)
		{
			DeclineActiveList(name, cb, null);
		}

		/// <summary>
		/// Remove the active list for this session.
		/// </summary>
		public void DeclineActiveList(string name, EventHandler<IqEventArgs> cb, object state)
		{
			XmppClient.IqFilter.SendIq(getDeclineListRequestIQ(name), cb, state);
		}

		/// <summary>
		/// The name parameter is not used; an Active element without a name tells the server to
		/// clear the active list.
		/// </summary>
		private Iq getDeclineListRequestIQ(string name)
		{
			PrivacyIq iq = new PrivacyIq() { Type = IqType.Set };
			// Must stay unnamed: setting a name here would activate that list instead of declining
			// it.
			iq.Privacy.Active = new Matrix.Xmpp.Privacy.Active();
			return iq;
		}

		/// <summary>
		/// Removes a list element.
		/// </summary>
		public void RemoveList(string name)
		{
			RemoveList(name, null, null);
		}
		
		/// <summary>
		/// Removes a list element.
		/// </summary>
		public void RemoveList(string name, EventHandler<IqEventArgs> cb)
		{
			RemoveList(name, cb, null);
		}

		/// <summary>
		/// Removes a list element.
		/// </summary>
		public void RemoveList(string name, EventHandler<IqEventArgs> cb, object state)
		{
			XmppClient.IqFilter.SendIq(getRemoveListRequestIQ(name), cb, state);
		}

		/// <summary>
		/// A set request naming a list with no items removes that list on the server.
		/// </summary>
		private Iq getRemoveListRequestIQ(string name)
		{
			PrivacyIq iq = new PrivacyIq() { Type = IqType.Set };

            iq.Privacy.AddList(new List() { Name = name});
			return iq;
		}
		
		/// <summary>
		/// Adds a list element.
		/// </summary>
		public void AddList(string name, Item[] rules)
		{
			AddList(name, rules, null, null);
		}

		/// <summary>
		/// Adds a list element.
		/// </summary>
		public void AddList(string name, Item[] rules, EventHandler<IqEventArgs> cb)
		{
			AddList(name, rules, cb, null);
		}

		/// <summary>
		/// Adds a list element.
		/// </summary>
		public void AddList(string name, Item[] rules, EventHandler<IqEventArgs> cb, object state)
		{
			// There is no separate add request: the server creates the list when the name is new,
			// so this sends the same request as UpdateList.
			UpdateList(name, rules, cb, state);
		}

		/// <summary>
		/// Updates the items in a list.
		/// </summary>
		public void UpdateList(string name, Item[] rules)
		{
			UpdateList(name, rules, null, null);
		}
		
		/// <summary>
		/// Updates the items in a list.
		/// </summary>
		public void UpdateList(string name, Item[] rules, EventHandler<IqEventArgs> cb)
		{
			UpdateList(name, rules, cb, null);
		}

		/// <summary>
		/// Updates the items in a list.
		/// </summary>
		public void UpdateList(string name, Item[] rules, EventHandler<IqEventArgs> cb, object state)
		{
			XmppClient.IqFilter.SendIq(getUpdateListRequestIQ(name, rules), cb, state);
		}

		/// <summary>
		/// The rules replace the whole list on the server, so every rule to keep must be sent, not
		/// just the changed ones.
		/// </summary>
		private Iq getUpdateListRequestIQ(string name, Item[] rules)
		{
			PrivacyIq iq = new PrivacyIq() { Type = IqType.Set };

			List l = new List(name);
			// Items keep their given Order values, and the server checks them in ascending Order,
			// not array order. For example, BlockByJid(x, 1) with AllowAll(2) blocks x and allows
			// everyone else.
			l.AddItems(rules);

			iq.Privacy.AddList(l);

			return iq;
		}

		#endregion

		#region Action Helpers
		/// <summary>
		/// Order values should be unique within one list.
		/// </summary>
		public static Item AllowByJid(Jid jid, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Jid;
			// Uses the Jid's string form as the match value.
			i.Val = jid.ToString();
			i.Action = Matrix.Xmpp.Privacy.Action.Allow;
			i.Order = order;
			return i;
		}
		
		public static Item BlockByJid(Jid jid, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Jid;
			i.Val = jid.ToString();
			i.Action = Matrix.Xmpp.Privacy.Action.Deny;
			i.Order = order;
			return i;
		}
		
		/// <summary>
		/// With a Stanza value the rule blocks only those stanza kinds; without one it blocks all
		/// traffic from the match.
		/// </summary>
		public static Item BlockByJid(Jid jid, Stanza stanza, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Jid;
			i.Val = jid.ToString();
			i.Action = Matrix.Xmpp.Privacy.Action.Deny;
			i.Stanza = stanza;
			i.Order = order;
			return i;
		}

		public static Item AllowByGroup(string group, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Group;
			i.Val = group;
			i.Action = Matrix.Xmpp.Privacy.Action.Allow;
			i.Order = order;
			return i;
		}
		public static Item BlockByGroup(string group, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Group;
			i.Val = group;
			i.Action = Matrix.Xmpp.Privacy.Action.Deny;
			i.Order = order;
			return i;
		}
		public static Item BlockByGroup(string group, Stanza stanza, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Group;
			i.Val = group;
			i.Action = Matrix.Xmpp.Privacy.Action.Deny;
			i.Stanza = stanza;
			i.Order = order;
			return i;
		}

		public static Item AllowBySubscription(Roster.Subscription subscription, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Subscription;
			// The enum name in lower case is the protocol's subscription value.
			i.Val = subscription.ToString().ToLower();
			i.Action = Matrix.Xmpp.Privacy.Action.Allow;
			i.Order = order;
			return i;
		}
		public static Item BlockBySubscription(Roster.Subscription subscription, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Subscription;
			i.Val = subscription.ToString().ToLower();
			i.Action = Matrix.Xmpp.Privacy.Action.Deny;
			i.Order = order;
			return i;
		}
		public static Item BlockBySubscription(Roster.Subscription subscription, Stanza stanza, int order)
		{
			Item i = new Item();
			i.Type = Matrix.Xmpp.Privacy.Type.Subscription;
			i.Val = subscription.ToString().ToLower();
			i.Action = Matrix.Xmpp.Privacy.Action.Deny;
			i.Stanza = stanza;
			i.Order = order;
			return i;
		}

		/// <summary>
		/// With no Type the item matches every sender, so it is normally given the highest Order as
		/// a fall-through rule.
		/// </summary>
		public static Item AllowAll(int order)
		{
			Item i = new Item();
			i.Action = Matrix.Xmpp.Privacy.Action.Allow;
			i.Order = order;
			return i;

		}

		public static Item BlockAll(int order)
		{
			Item i = new Item();
			i.Action = Matrix.Xmpp.Privacy.Action.Deny;
			i.Order = order;
			return i;
		}

		public static Item AllowAll(Stanza stanza, int order)
		{
			Item i = new Item();
			i.Action = Matrix.Xmpp.Privacy.Action.Allow;
			i.Stanza = stanza;
			i.Order = order;
			return i;
		}

		public static Item BlockAll(Stanza stanza, int order)
		{
			Item i = new Item();
			i.Action = Matrix.Xmpp.Privacy.Action.Deny;
			i.Stanza = stanza;
			i.Order = order;
			return i;
		}
		#endregion
	}
}
