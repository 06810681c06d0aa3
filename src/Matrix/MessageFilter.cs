using System;
using System.Collections.Generic;
using Matrix.Xmpp.Client;

namespace Matrix
{
	///<summary>
	///            Generic message filter.
	///        </summary>
	public class MessageFilter : StanzaFilter
	{
		/// <summary>
		/// Initializes a new instance of the MessageFilter class.
		/// </summary>
		/// <param name="con">The client whose incoming messages are filtered.</param>
		public MessageFilter(XmppClient con)
		{
			this.client = con;
			this.client.OnMessage += this.OnClientMessage;
		}

		/// <summary>
		/// Add an entry to the MessageFilter.
		/// </summary>
		/// <param name="jid">The Jid</param>
		/// <param name="comparer">The comparer to use to locate the registration entry.</param>
		/// <param name="eh">The event to fire if a match is found.</param>
		/// <returns>True once a registration for the Jid exists.</returns>
		public bool Add(Jid jid, IComparer<Jid> comparer, EventHandler<MessageEventArgs> eh)
		{
			return this.Add(jid, comparer, eh, null);
		}
		

		/// <summary>
		/// Add an entry to the MessageFilter.
		/// </summary>
		/// <param name="jid">The Jid.</param>
		/// <param name="comparer">The comparer to use to locate the registration entry.</param>
		/// <param name="eh">The event to fire if a match is found.</param>
		/// <param name="state">Associates state with this registration. This state will be returned to the event handler.</param>
		/// <returns>True once a registration for the Jid exists.</returns>
		public bool Add(Jid jid, IComparer<Jid> comparer, EventHandler<MessageEventArgs> eh, object state)
		{
			// If the Jid is already registered, the existing entry is kept and the new handler and
			// state are dropped; true is returned either way.
			lock (this.syncRoot)
			{
				if (this.jidCallbacks.ContainsKey(jid))
				{
					return true;
				}
				else
				{
					this.jidCallbacks.Add(jid, new PendingAck

					{
						MessageHandler = eh,
						Comparer = comparer,
						State = state
					});
					return true;
				}
			}
		}

		private void OnClientMessage(object sender, MessageEventArgs e)
		{
			lock (this.syncRoot)
			{
				if (e.Message == null)
				{
					return;
				}
				// Keys and values are copied in the dictionary's matching enumeration order, so
				// the same index pairs each Jid with its entry.
				PendingAck[] entries = new PendingAck[this.jidCallbacks.Count];
				Jid[] jids = new Jid[this.jidCallbacks.Count];
				this.jidCallbacks.Values.CopyTo(entries, 0);
				this.jidCallbacks.Keys.CopyTo(jids, 0);
				for (int i = 0; i < entries.Length; i++)
				{
					PendingAck entry = entries[i];
					// Every entry whose comparer returns 0 against the sender fires, not just the
					// first.
					if (entry.Comparer.Compare(jids[i], e.Message.From) == 0)
					{
						// When several entries match, e.State ends up holding the last match's
						// state.
						e.State = entry.State;
						// Handlers run while the lock is held.
						entry.MessageHandler(this, new MessageEventArgs(e.Message)
						{
							State = entry.State
						});
					}
				}
			}
		}
	}
}
