// The stand-in XMPP server for the library's tests and example: the roster of each account and
// the presence subscriptions between accounts (RFC 6121). Roster get is answered from the store
// (nothing when the client already holds the current version), roster set and remove change it,
// and every change is pushed to the user's sessions with the new version. Subscribe, subscribed,
// unsubscribe and unsubscribed change the subscription states in both rosters and go on to the
// contact; a request waits for the contact's initial presence when it has none. Presence without
// a recipient goes to the contacts with a 'from' subscription, and the initial presence is
// answered with the last presence of each contact the user has a 'to' subscription to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Stream.Features;
using Client = Matrix.Xmpp.Client;
using RosterItem = Matrix.Xmpp.Roster.RosterItem;
using StreamFeatures = Matrix.Xmpp.Stream.StreamFeatures;
using Subscription = Matrix.Xmpp.Roster.Subscription;

namespace Matrix.Stubs
{
    internal sealed class RosterModule : ServerModule
    {
        private sealed class Contact
        {
            public string Jid;
            public string Name;
            public List<string> Groups = new List<string>();
            public Subscription Subscription;
            // The user's own subscribe request to this contact is pending.
            public bool Ask;
        }

        private sealed class Account
        {
            public readonly List<Contact> Contacts = new List<Contact>();
            public int Version;
            // Subscribe requests from other users that this user has not answered yet.
            public readonly Dictionary<string, Client.Presence> Requests = new Dictionary<string, Client.Presence>();
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        // The last presence each session broadcast, for the sessions that are available.
        private readonly Dictionary<ClientSession, Client.Presence> available = new Dictionary<ClientSession, Client.Presence>();

        public RosterModule(XmppServer server) : base(server)
        {
        }

        public override void AddFeatures(ClientSession session, StreamFeatures features)
        {
            if (session.User != null)
                features.Add(new RosterVersioning());
        }

        public override bool OnElement(ClientSession session, XmppXElement element)
        {
            if (session.Jid == null)
                return false;
            var iq = element as Client.Iq;
            if (iq != null && iq.Query is Roster && (iq.Type == IqType.Get || iq.Type == IqType.Set) && ToServer(session, iq))
            {
                lock (sync)
                {
                    if (iq.Type == IqType.Get)
                        OnGet(session, iq);
                    else
                        OnSet(session, iq);
                }
                return true;
            }
            var presence = element as Client.Presence;
            if (presence == null)
                return false;
            Jid to;
            try { to = presence.To; }
            catch (Exception) { return false; }
            lock (sync)
            {
                PresenceType type = presence.Type;
                if (to == null && (type == PresenceType.Available || type == PresenceType.Unavailable))
                    Broadcast(session, presence);
                else if (to != null && to.Server == Server.Domain && !string.IsNullOrEmpty(to.User)
                    && type >= PresenceType.Subscribe && type <= PresenceType.Unsubscribed)
                    OnSubscription(session.Jid.Bare, to.Bare, presence);
                else
                    return false;
            }
            return true;
        }

        public override void OnSessionEnded(ClientSession session)
        {
            lock (sync)
                if (available.ContainsKey(session))
                    Broadcast(session, new Client.Presence(PresenceType.Unavailable));
        }

        private bool ToServer(ClientSession session, Client.Iq iq)
        {
            try { return iq.To == null || iq.To.ToString() == Server.Domain || iq.To.ToString() == session.Jid.Bare; }
            catch (Exception) { return false; }
        }

        /// <summary>For the privacy lists: user's contacts, each as bare Jid, subscription and groups.</summary>
        internal List<Tuple<string, Subscription, List<string>>> ContactsOf(string user)
        {
            lock (sync)
                return AccountOf(user).Contacts.Select(c => Tuple.Create(c.Jid, c.Subscription, c.Groups.ToList())).ToList();
        }

        private Account AccountOf(string bare)
        {
            Account account;
            if (!accounts.TryGetValue(bare, out account))
                accounts[bare] = account = new Account();
            return account;
        }

        #region roster
        private void OnGet(ClientSession session, Client.Iq iq)
        {
            Account account = AccountOf(session.Jid.Bare);
            string version = account.Version.ToString(CultureInfo.InvariantCulture);
            var result = new Client.Iq { Type = IqType.Result, Id = iq.Id, To = session.Jid };
            // The client's copy is current: an empty result (RFC 6121, 2.6.3).
            if (((Roster)iq.Query).Version != version)
            {
                var roster = new Roster { Version = version };
                foreach (Contact contact in account.Contacts)
                    roster.AddRosterItem(ToItem(contact));
                result.Add(roster);
            }
            session.Send(result);
        }

        private void OnSet(ClientSession session, Client.Iq iq)
        {
            List<RosterItem> items = ((Roster)iq.Query).GetRoster().ToList();
            Jid jid = null;
            try { jid = items.Count == 1 ? items[0].Jid : null; }
            catch (Exception) { }
            // One item with a Jid, and not the user's own (RFC 6121, 2.3.3).
            if (jid == null || jid.Bare == session.Jid.Bare)
            {
                Server.ReplyError(session, iq, jid == null ? ErrorCondition.BadRequest : ErrorCondition.NotAllowed, ErrorType.Modify);
                return;
            }
            string user = session.Jid.Bare, bare = jid.Bare;
            Account account = AccountOf(user);
            Contact contact = account.Contacts.FirstOrDefault(c => c.Jid == bare);
            if (items[0].Subscription == Subscription.Remove)
            {
                if (contact == null)
                {
                    Server.ReplyError(session, iq, ErrorCondition.ItemNotFound, ErrorType.Cancel);
                    return;
                }
                // Removing a contact cancels the subscriptions both ways (RFC 6121, 2.5.2).
                if (contact.Subscription == Subscription.To || contact.Subscription == Subscription.Both)
                    OnSubscription(user, bare, new Client.Presence(PresenceType.Unsubscribe));
                if (contact.Subscription == Subscription.From || contact.Subscription == Subscription.Both)
                    OnSubscription(user, bare, new Client.Presence(PresenceType.Unsubscribed));
                account.Contacts.Remove(contact);
                account.Requests.Remove(bare);
                Push(user, contact, true);
            }
            else
            {
                if (contact == null)
                    account.Contacts.Add(contact = new Contact { Jid = bare });
                // The subscription is the server's to keep; name and groups are the client's.
                contact.Name = items[0].Name;
                contact.Groups = items[0].GetGroups().Distinct().ToList();
                Push(user, contact, false);
            }
            session.Send(new Client.Iq { Type = IqType.Result, Id = iq.Id, To = session.Jid });
        }

        private static RosterItem ToItem(Contact contact)
        {
            var item = new RosterItem { Jid = new Jid(contact.Jid), Subscription = contact.Subscription };
            if (contact.Name != null)
                item.Name = contact.Name;
            foreach (string group in contact.Groups)
                item.AddGroup(group);
            return item;
        }

        /// <summary>A new version of user's roster, pushed to each of the user's sessions.</summary>
        private void Push(string user, Contact contact, bool removed)
        {
            Account account = AccountOf(user);
            account.Version++;
            RosterItem item = removed ? new RosterItem { Jid = new Jid(contact.Jid), Subscription = Subscription.Remove } : ToItem(contact);
            foreach (ClientSession session in Server.SessionsOf(new Jid(user)))
            {
                var push = new Client.Iq { Type = IqType.Set, To = session.Jid };
                push.GenerateId();
                var roster = new Roster { Version = account.Version.ToString(CultureInfo.InvariantCulture) };
                roster.AddRosterItem(item);
                push.Add(roster);
                session.Send(push);
            }
        }
        #endregion

        #region subscriptions
        /// <summary>
        /// A subscription presence from user to contact (both bare): the states of both rosters
        /// change as RFC 6121, 3 says, and the presence goes on to the contact when it changed
        /// something (or, for subscribe, is a new request).
        /// </summary>
        private void OnSubscription(string user, string contactJid, Client.Presence presence)
        {
            Account mine = AccountOf(user), theirs = AccountOf(contactJid);
            Contact contact = mine.Contacts.FirstOrDefault(c => c.Jid == contactJid);
            Contact me = theirs.Contacts.FirstOrDefault(c => c.Jid == user);
            Client.Presence outgoing = Copy(presence, new Jid(contactJid));
            outgoing.From = new Jid(user);
            // Whether user saw contact's presence, and contact user's, before this presence.
            bool saw = contact != null && Has(contact, Subscription.To), seen = me != null && Has(me, Subscription.To);
            switch (presence.Type)
            {
                case PresenceType.Subscribe:
                    if (contact == null)
                        mine.Contacts.Add(contact = new Contact { Jid = contactJid });
                    if (!contact.Ask && !Has(contact, Subscription.To))
                    {
                        contact.Ask = true;
                        Push(user, contact, false);
                    }
                    theirs.Requests[user] = outgoing;
                    if (me != null && Has(me, Subscription.From))
                    {
                        // Approved already: the contact's server answers for it (RFC 6121, 3.1.3).
                        OnSubscription(contactJid, user, new Client.Presence(PresenceType.Subscribed));
                        return;
                    }
                    break;
                case PresenceType.Subscribed:
                    if (!mine.Requests.Remove(contactJid))
                        return;
                    if (contact == null)
                        mine.Contacts.Add(contact = new Contact { Jid = contactJid });
                    Set(user, contact, Subscription.From, true);
                    if (me == null || !me.Ask)
                        return;
                    me.Ask = false;
                    Set(contactJid, me, Subscription.To, true);
                    break;
                case PresenceType.Unsubscribe:
                    if (contact == null || !(contact.Ask || Has(contact, Subscription.To)))
                        return;
                    contact.Ask = false;
                    Set(user, contact, Subscription.To, false);
                    theirs.Requests.Remove(user);
                    if (me != null)
                        Set(contactJid, me, Subscription.From, false);
                    break;
                case PresenceType.Unsubscribed:
                    bool requested = mine.Requests.Remove(contactJid);
                    if (!requested && (contact == null || !Has(contact, Subscription.From)))
                        return;
                    if (contact != null)
                        Set(user, contact, Subscription.From, false);
                    if (me != null)
                    {
                        me.Ask = false;
                        Set(contactJid, me, Subscription.To, false);
                    }
                    break;
            }
            DeliverTo(contactJid, outgoing, presence.Type == PresenceType.Subscribe);
            // The subscriber now sees the contact's presence, or sees it go (RFC 6121, 3.1.5, 3.2.3).
            if (presence.Type == PresenceType.Subscribed || (presence.Type == PresenceType.Unsubscribed && seen))
                SendPresenceOf(user, contactJid, presence.Type == PresenceType.Subscribed);
            else if (presence.Type == PresenceType.Unsubscribe && saw)
                SendPresenceOf(contactJid, user, false);
        }

        private static bool Has(Contact contact, Subscription direction)
        {
            return contact.Subscription == direction || contact.Subscription == Subscription.Both;
        }

        /// <summary>Adds or takes away one direction of contact's subscription, pushing a change.</summary>
        private void Set(string user, Contact contact, Subscription direction, bool on)
        {
            Subscription other = direction == Subscription.To ? Subscription.From : Subscription.To;
            bool hasOther = Has(contact, other);
            Subscription state = on ? (hasOther ? Subscription.Both : direction) : (hasOther ? other : Subscription.None);
            if (state == contact.Subscription)
                return;
            contact.Subscription = state;
            Push(user, contact, false);
        }

        /// <summary>Delivers presence to the available sessions of bare; a subscribe request
        /// that finds none waits for the next initial presence.</summary>
        private void DeliverTo(string bare, Client.Presence presence, bool request)
        {
            foreach (ClientSession session in Server.SessionsOf(new Jid(bare)))
                if (!request || available.ContainsKey(session))
                    session.Deliver(Copy(presence, session.Jid));
        }

        /// <summary>Sends the presence of each available session of contact to user's available
        /// sessions, or unavailable in its place.</summary>
        private void SendPresenceOf(string contact, string user, bool current)
        {
            foreach (KeyValuePair<ClientSession, Client.Presence> pair in available.Where(p => p.Key.Jid.Bare == contact).ToList())
            {
                Client.Presence presence = current ? pair.Value : new Client.Presence(PresenceType.Unavailable) { From = pair.Key.Jid };
                foreach (ClientSession session in available.Keys.Where(s => s.Jid.Bare == user).ToList())
                    session.Deliver(Copy(presence, session.Jid));
            }
        }

        private static Client.Presence Copy(Client.Presence presence, Jid to)
        {
            var copy = (Client.Presence)XmppXElement.LoadXml(presence.ToString(false));
            copy.To = to;
            return copy;
        }
        #endregion

        #region presence
        /// <summary>
        /// Available or unavailable presence without a recipient: it goes to the contacts with a
        /// 'from' subscription. The first available presence of a session also brings it the last
        /// presence of each contact with a 'to' subscription and the requests waiting for it.
        /// </summary>
        private void Broadcast(ClientSession session, Client.Presence presence)
        {
            presence.From = session.Jid;
            bool initial = !available.ContainsKey(session);
            if (presence.Type == PresenceType.Unavailable)
            {
                if (initial)
                    return;
                available.Remove(session);
            }
            else
                available[session] = presence;
            string user = session.Jid.Bare;
            Account account = AccountOf(user);
            foreach (Contact contact in account.Contacts.Where(c => Has(c, Subscription.From)))
                foreach (ClientSession target in available.Keys.Where(s => s.Jid.Bare == contact.Jid).ToList())
                    target.Deliver(Copy(presence, target.Jid));
            if (!initial || presence.Type == PresenceType.Unavailable)
                return;
            foreach (Contact contact in account.Contacts.Where(c => Has(c, Subscription.To)))
                foreach (KeyValuePair<ClientSession, Client.Presence> pair in available.Where(p => p.Key.Jid.Bare == contact.Jid))
                    session.Deliver(Copy(pair.Value, session.Jid));
            foreach (Client.Presence request in account.Requests.Values)
                session.Deliver(Copy(request, session.Jid));
        }
        #endregion
    }
}
