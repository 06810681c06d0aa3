using System;
using System.ComponentModel;
using Matrix.Xmpp.Nickname;

namespace Matrix.Xmpp.Client
{
	/// <summary>
	/// Class to handle incoming presence nofications of contacts.
	/// </summary>
	[ToolboxItem(true)]
	public class PresenceManager : Matrix.Xmpp.Base.Manager
	{
		#region << Constructors >>
		/// <summary>
		/// The client must be set before any Send call, or Send throws PropertyNotSetException.
		/// </summary>
		public PresenceManager(XmppClient xmppClient)
		{
			XmppClient = xmppClient;
		}
		#endregion


        #region << Events >>
        /// <summary>
        /// Event that is fired when a user 'comes online' for which a roster item 
        /// exists.
        /// </summary>
        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnAvailablePresence;

        /// <summary>
        /// Event that is fired when a user 'goes offline' for which a roster item 
        /// exists. 
        /// </summary>
        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnUnavailablePresence;

        /// <summary>
        /// Event that is fired when a user 'goes invisible' for which a roster item 
        /// exists. This presence value not supported in XMPP/Jabber.
        /// </summary>
        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnInvisiblePresence;

        /// <summary>
        /// Event that is fired when a presence error was returned.
        /// </summary>
        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnPresenceError;

        /// <summary>
        /// Raised when a contact asks to subscribe to this user's presence; answer with
        /// ApproveSubscriptionRequest or DenySubscriptionRequest.
        /// </summary>
        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnSubscribe;

        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnSubscribed;

        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnUnsubscribe;

        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnUnsubscribed;
        #endregion


        #region << Member Methods >>
        /// <summary>
		/// Sends a subscription request to the specified Jid.
		/// </summary>
		/// <param name="to">Jid to request subscription for.</param>
		public void Subscribe(Jid to)
		{
			Subscribe(to, null, null);
		}
		/// <summary>
		/// Sends a subscription request to the specified Jid with a message.
		/// </summary>
		/// <param name="to">Jid to request subscription for.</param>
		/// <param name="message">The message to include with the subscription request.</param>
		public void Subscribe(Jid to, string message)
		{
			Subscribe(to, message, null);
		}
		/// <summary>
		/// Sends a subscription request to the specified Jid with a message.
		/// </summary>
		/// <param name="to">Jid to request subscription for.</param>
		/// <param name="message">The message to include with the subscription request. </param>
		/// <param name="nickname">The nickname to include.</param>
		public void Subscribe(Jid to, string message, string nickname)
		{
            // Only subscribe requests get an Id; the unsubscribe, approve and deny presences are
            // sent without one.
            Presence presence = new Presence()
            {
                Type = PresenceType.Subscribe,
                To = to,
                Id = Id.GetNextId()
            };

			// Empty and null nicknames are both skipped, so no empty Nick element is ever sent.
			if (!string.IsNullOrEmpty(nickname))
			{
				// Relies on the explicit string-to-Nick conversion defined on Nick.
				presence.Nick = (Nick)nickname;
			}
			// The message travels as the presence status text, and it is left out when empty.
			if (!string.IsNullOrEmpty(message))
			{
				presence.Status = message;
			}

			Send(presence);
		}

		
		/// <summary>
		/// Sends a unsubscription request to the specified Jid.
		/// </summary>
		/// <param name="to">Jid to unsubscription from.</param>
		public void Unsubscribe(Jid to)
		{
			Presence p = new Presence()
			{
				Type = PresenceType.Unsubscribe,
				To = to
			};

			Send(p);
		}
		/// <summary>
		/// Answers an incoming subscribe request by sending a subscribed presence to the requester.
		/// </summary>
		public void ApproveSubscriptionRequest(Jid to)
		{
			Presence p = new Presence()
			{
				Type = PresenceType.Subscribed,
				To = to
			};

			Send(p);
		}
		/// <summary>
		/// Refuses a subscribe request with an unsubscribed presence; the same type also revokes an
		/// earlier approval.
		/// </summary>
		public void DenySubscriptionRequest(Jid to)
		{
			Presence p = new Presence()
			{
				Type = PresenceType.Unsubscribed,
				To = to
			}; 

			Send(p);
		}

        /// <summary>
        /// Sends a presence to the server and/or to a specific recipient.
        /// </summary>
        /// <param name="presence">Presence object.</param>
        private void Send(Presence presence)
        {
            // Fails loudly instead of dropping the stanza when no client is attached.
            if (XmppClient != null)
            {
                XmppClient.Send(presence);
            }
            else
            {
                throw new PropertyNotSetException("XmppClient");
            }
        }
        #endregion


        #region Internal methods
		/// <summary>
		/// Routes each incoming presence by its type to exactly one event; types without a case are
		/// ignored.
		/// </summary>
		internal override void HandlePresence(object sender, PresenceEventArgs e)
		{
            Presence presence = e.Presence;

			switch (presence.Type)
			{
				case PresenceType.Available:
					// Invoking through XmppClient lets the client decide which thread the handlers
					// run on.
					if (OnAvailablePresence != null)
                        XmppClient.InvokeWithEventArgs(OnAvailablePresence, this, new PresenceEventArgs(presence));
					break;

				case PresenceType.Unavailable:
					if (OnUnavailablePresence != null)
                        XmppClient.InvokeWithEventArgs(OnUnavailablePresence, this, new PresenceEventArgs(presence));
					break;

				case PresenceType.Error:
					if (OnPresenceError != null)
                        XmppClient.InvokeWithEventArgs(OnPresenceError, this, new PresenceEventArgs(presence));
					break;

                case PresenceType.Subscribe:
					if (OnSubscribe != null)
                        XmppClient.InvokeWithEventArgs(OnSubscribe, this, new PresenceEventArgs(presence));
					break;

				case PresenceType.Subscribed:
					if (OnSubscribed != null)
                        XmppClient.InvokeWithEventArgs(OnSubscribed, this, new PresenceEventArgs(presence));
					break;

				case PresenceType.Unsubscribe:
					if (OnUnsubscribe != null)
                        XmppClient.InvokeWithEventArgs(OnUnsubscribe, this, new PresenceEventArgs(presence));
					break;

				case PresenceType.Unsubscribed:
					if (OnUnsubscribed != null)
                        XmppClient.InvokeWithEventArgs(OnUnsubscribed, this, new PresenceEventArgs(presence));
					break;

				// Invisible is not an XMPP presence type, so this case fires only for presences
				// that another part of this library has marked that way.
				case PresenceType.Invisible:
					if (OnInvisiblePresence != null)
                        XmppClient.InvokeWithEventArgs(OnInvisiblePresence, this, new PresenceEventArgs(presence));
					break;
			}
		}

        #endregion

    }
}
