using System;
using System.ComponentModel;

using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.RosterItemExchange;

namespace Matrix.Xmpp.Client
{
	[ToolboxItem(true)]
	public class RosterManager : Manager
	{
		/// <summary>
		/// Binds this manager to one client. All requests and events go through it.
		/// </summary>
		public RosterManager(XmppClient xmppClient)
		{
			this.XmppClient = xmppClient;
		}
		
		#region << Events >>
		
		public event EventHandler<RosterExchangeEventArgs> OnRosterExchange;
		#endregion
		
		#region << AddRosterItem Methods >>

		/// <summary>
		/// Add a roster item
		/// </summary>
		/// <param name="jid"></param>
		public void Add(Jid jid)
		{
			Add(jid, null, new string[] { });
		}

		/// <summary>
		/// Add a RosterItem.
		/// </summary>
		/// <param name="jid"></param>
		public void Add(Jid jid, EventHandler<IqEventArgs> cb)
		{
			Add(jid, null, new string[] {}, cb);
		}
		
		/// <summary>
		/// Add a RosterItem.
		/// </summary>
		/// <param name="jid"></param>
		public void Add(Jid jid, EventHandler<IqEventArgs> cb, object state)
		{
			Add(jid, null, new string[] {}, cb, state);
		}
		
		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		public void Add(Jid jid, string nickname, string group)
		{
			// A null or empty group becomes an empty array rather than an array holding one empty
			// entry.
			Add(jid, nickname, string.IsNullOrEmpty(group) ? new string[] {} : new string[] { group });
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		public void Add(Jid jid, string nickname, string group, EventHandler<IqEventArgs> cb)
		{
			Add(jid, nickname, string.IsNullOrEmpty(group) ? new string[] {} : new string[] { group }, cb);
		}
		
		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		public void Add(Jid jid, string nickname, string group, EventHandler<IqEventArgs> cb, object state)
		{
			Add(jid, nickname, string.IsNullOrEmpty(group) ? new string[] {} : new string[] { group }, cb, state);
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		public void Add(Jid jid, string nickname)
		{
			Add(jid, nickname, new string[] { });
		}
		
		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		public void Add(Jid jid, string nickname, EventHandler<IqEventArgs> cb)
		{
			Add(jid, nickname, new string[] { }, cb);
		}
		
		/// <summary>
		/// Add a RosterItem.
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		public void Add(Jid jid, string nickname, EventHandler<IqEventArgs> cb, object state)
		{
			Add(jid, nickname, new string[] { }, cb, state);
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		public void Add(Jid jid, string nickname, string[] group)
		{
			Add(jid, nickname, group, null, null);
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		public void Add(Jid jid, string nickname, string[] group, EventHandler<IqEventArgs> cb)
		{
			Add(jid, nickname, group, cb, null);
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		public void Add(Jid jid, string nickname, string[] group, EventHandler<IqEventArgs> cb, object state)
		{
			Iq iq = BuildAddIq(jid, nickname, group);
            // The callback and state go with the request and are used when its reply arrives.
            // Either may be null.
            SendIq(iq, cb, state);
		}

        /// <summary>
        /// Update calls the same path as Add, so an item is always sent whole as a roster set. The
        /// groups given replace the item's groups, and an empty array sends it with none.
        /// </summary>
        internal Iq BuildAddIq(Jid jid, string nickname, string[] group)
        {
            var rosterIq = new RosterIq { Type = IqType.Set };
            var ri = new Matrix.Xmpp.Roster.RosterItem { Jid = jid };

			// A null or empty nickname leaves Name unset, so the item goes out without a name.
			if (!string.IsNullOrEmpty(nickname))
				ri.Name = nickname;

			// A null group array is accepted and gives an item with no groups. Each entry is added
			// as given, so duplicates or empty strings are not filtered here.
			if (group != null)
			{
				foreach (string g in group)
					ri.AddGroup(g);
			}
			rosterIq.Roster.AddRosterItem(ri);

            return rosterIq;
        }
		#endregion


		#region << UpdateRosterItem methods >>

		/// <summary>
		/// Update overloads without a group argument send an empty group list. Because the item is
		/// sent whole, this clears any groups it had.
		/// </summary>
		public void Update(Jid jid, string nickname)
		{
			Add(jid, nickname, new string[] { });
		}
		
		public void Update(Jid jid, string nickname, EventHandler<IqEventArgs> cb)
		{
			Add(jid, nickname, new string[] { }, cb);
		}
		
		public void Update(Jid jid, string nickname, EventHandler<IqEventArgs> cb, object state)
		{
			Add(jid, nickname, new string[] { }, cb, state);
		}
		
		/// <summary>
		/// Sends the item with no name and no groups.
		/// </summary>
		public void Update(Jid jid)
		{
			Add(jid, null, new string[] { });
		}
		
		public void Update(Jid jid, EventHandler<IqEventArgs> cb)
		{
			Add(jid, null, new string[] { }, cb);
		}
		
		public void Update(Jid jid, EventHandler<IqEventArgs> cb, object state)
		{
			Add(jid, null, new string[] { }, cb, state);
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		public void Update(Jid jid, string nickname, string group)
		{
			Add(jid, nickname, group);
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		/// <param name="cb"></param>
		public void Update(Jid jid, string nickname, string group, EventHandler<IqEventArgs> cb)
		{
			Add(jid, nickname, group, cb);
		}
		
		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		/// <param name="cb"></param>
		public void Update(Jid jid, string nickname, string group, EventHandler<IqEventArgs> cb, object state)
		{
			Add(jid, nickname, group, cb, state);
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		public void Update(Jid jid, string nickname, string[] group)
		{
			Add(jid, nickname, group);
		}

		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		/// <param name="cb"></param>
		public void Update(Jid jid, string nickname, string[] group, EventHandler<IqEventArgs> cb)
		{
			Add(jid, nickname, group, cb);
		}
		
		/// <summary>
		/// Add a RosterItem
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="nickname"></param>
		/// <param name="group"></param>
		/// <param name="cb"></param>
		public void Update(Jid jid, string nickname, string[] group, EventHandler<IqEventArgs> cb, object state)
		{
			Add(jid, nickname, group, cb, state);
		}
		#endregion


		#region << RemoveRoster methods >>
		/// <summary>
		/// Remove a Rosteritem.
		/// </summary>
		/// <param name="jid"></param>
		public void Remove(Jid jid)
		{
			Remove(jid, null, null);
		}

		/// <summary>
		/// Remove a Rosteritem.
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="cb"></param>
		public void Remove(Jid jid, EventHandler<IqEventArgs> cb)
		{
			Remove(jid, cb, null);
		}
		
		/// <summary>
		/// Remove a Rosteritem.
		/// </summary>
		/// <param name="jid"></param>
		/// <param name="cb"></param>
		public void Remove(Jid jid, EventHandler<IqEventArgs> cb, object state)
		{
			RosterIq rosterIq = BuildRemoveRosterIq(jid);
			
			SendIq(rosterIq, cb, state);
		}

		private RosterIq BuildRemoveRosterIq(Jid jid)
		{
			var rosterIq = new RosterIq { Type = IqType.Set };
			// A roster set with Subscription Remove asks for the contact to be deleted rather than
			// updated. Name and groups are not needed.
			var ri = new Matrix.Xmpp.Roster.RosterItem { Jid = jid, Subscription = Roster.Subscription.Remove };

			rosterIq.Roster.AddRosterItem(ri);

			return rosterIq;
		}
		#endregion

		public void SendRosterItems(Jid to, RosterExchangeItem[] items)
		{
			SendRosterItems(to, items, null);
		}


		/// <summary>
		/// A null body leaves the message without a Body element. An empty string is still set.
		/// </summary>
		public void SendRosterItems(Jid to, RosterExchangeItem[] items, string body)
		{
			var msg = new Message { To = to };
			if (body != null)
				msg.Body = body;

			var rosterExchange = new Exchange();
			// Items must not be null, or the foreach throws. An empty array still sends a message
			// with an empty Exchange element.
			foreach (var i in items)
			{
				rosterExchange.AddRosterExchangeItem(i);
			}
			msg.Add(rosterExchange);
			// Fire and forget: no reply is tracked and no callback is raised for this message.
			SendElement(msg);
		}

		
		/// <summary>
		/// Raises OnRosterExchange only when the message carries an Exchange element and at least
		/// one handler is attached. Otherwise the message is ignored here.
		/// </summary>
		internal override void HandleMessage(object sender, MessageEventArgs e)
		{
			if (e.Message.Element<Exchange>() != null && OnRosterExchange != null)
			{
				RosterExchangeEventArgs r = new RosterExchangeEventArgs(e.Message.Element<Exchange>());
				
				// Goes through XmppClient.InvokeWithEventArgs rather than calling the delegate
				// directly, so the client decides how and where handlers run.
				XmppClient.InvokeWithEventArgs(OnRosterExchange, this, r);
			}
		}
	}
}
