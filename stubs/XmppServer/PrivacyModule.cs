// The stand-in XMPP server for the library's tests and example: privacy lists (XEP-0016). Each
// account keeps its named lists and its default list, each session its active list. The privacy
// query reads the names or one list, adds, replaces and removes lists, and sets or declines the
// active and the default list. The list that applies to a session (its active list, else the
// default list) decides which routed stanzas reach it: its rules are tried in ascending order and
// the first that matches the sender (by Jid, by group or subscription in the receiver's roster,
// or everyone) and covers the stanza's kind allows or denies it; none matching allows it.
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Client = Matrix.Xmpp.Client;
using Privacy = Matrix.Xmpp.Privacy;
using Subscription = Matrix.Xmpp.Roster.Subscription;

namespace Matrix.Stubs
{
    internal sealed class PrivacyModule : ServerModule
    {
        private sealed class Account
        {
            // Each list's rules in ascending order.
            public readonly Dictionary<string, List<Privacy.Item>> Lists = new Dictionary<string, List<Privacy.Item>>();
            public string Default;
        }

        private static readonly string[] Subscriptions = { "none", "to", "from", "both" };

        private readonly object sync = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<ClientSession, string> active = new Dictionary<ClientSession, string>();

        public PrivacyModule(XmppServer server) : base(server)
        {
        }

        private RosterModule Roster
        {
            get { return Server.Modules.OfType<RosterModule>().Single(); }
        }

        public override bool OnElement(ClientSession session, XmppXElement element)
        {
            var iq = element as Client.Iq;
            if (session.Jid == null || iq == null || !(iq.Query is Privacy.Privacy) || (iq.Type != IqType.Get && iq.Type != IqType.Set))
                return false;
            try
            {
                if (iq.To != null && iq.To.ToString() != Server.Domain && iq.To.ToString() != session.Jid.Bare)
                    return false;
            }
            catch (Exception) { return false; }
            string user = session.Jid.Bare;
            List<XmppXElement> children = iq.Query.Elements<XmppXElement>().ToList();
            // Taken before the lock: the roster and the server lock on their own.
            var contacts = Roster.ContactsOf(user);
            List<ClientSession> others = Server.SessionsOf(session.Jid).Where(s => s != session).ToList();
            ErrorCondition? error;
            lock (sync)
            {
                Account account;
                if (!accounts.TryGetValue(user, out account))
                    accounts[user] = account = new Account();
                if (iq.Type == IqType.Get)
                    error = Get(session, iq, account, children);
                else if (children.Count != 1)
                    error = ErrorCondition.BadRequest;
                else
                    error = Set(session, account, children[0], contacts, others);
            }
            if (error != null)
                Server.ReplyError(session, iq, error.Value, error == ErrorCondition.BadRequest ? ErrorType.Modify : ErrorType.Cancel);
            else if (iq.Type == IqType.Set)
                session.Send(new Client.Iq { Type = IqType.Result, Id = iq.Id, To = session.Jid });
            return true;
        }

        public override void OnSessionEnded(ClientSession session)
        {
            lock (sync)
                active.Remove(session);
        }

        /// <summary>Answers a get of the names (no child) or of one list.</summary>
        private ErrorCondition? Get(ClientSession session, Client.Iq iq, Account account, List<XmppXElement> children)
        {
            var privacy = new Privacy.Privacy();
            string name;
            if (children.Count == 0)
            {
                if (active.TryGetValue(session, out name))
                    privacy.Active = new Privacy.Active { Name = name };
                if (account.Default != null)
                    privacy.Default = new Privacy.Default { Name = account.Default };
                foreach (string list in account.Lists.Keys)
                    privacy.AddList(new Privacy.List(list));
            }
            else
            {
                var wanted = children[0] as Privacy.List;
                if (children.Count != 1 || wanted == null || wanted.Name == null)
                    return ErrorCondition.BadRequest;
                List<Privacy.Item> items;
                if (!account.Lists.TryGetValue(wanted.Name, out items))
                    return ErrorCondition.ItemNotFound;
                var list = new Privacy.List(wanted.Name);
                list.AddItems(items.ToArray());
                privacy.AddList(list);
            }
            var result = new Client.Iq { Type = IqType.Result, Id = iq.Id, To = session.Jid };
            result.Add(privacy);
            session.Send(result);
            return null;
        }

        /// <summary>Sets the active or default list, or adds, replaces or removes a list.</summary>
        private ErrorCondition? Set(ClientSession session, Account account, XmppXElement child,
            List<Tuple<string, Subscription, List<string>>> contacts, List<ClientSession> others)
        {
            if (child is Privacy.Active)
            {
                string name = ((Privacy.Active)child).Name;
                if (name == null)
                    active.Remove(session);
                else if (!account.Lists.ContainsKey(name))
                    return ErrorCondition.ItemNotFound;
                else
                    active[session] = name;
                return null;
            }
            if (child is Privacy.Default)
            {
                string name = ((Privacy.Default)child).Name;
                if (name != null && !account.Lists.ContainsKey(name))
                    return ErrorCondition.ItemNotFound;
                // Another session applies the default list now (XEP-0016, 2.6).
                if (account.Default != null && others.Any(s => !active.ContainsKey(s)))
                    return ErrorCondition.Conflict;
                account.Default = name;
                return null;
            }
            var list = child as Privacy.List;
            if (list == null || list.Name == null)
                return ErrorCondition.BadRequest;
            List<Privacy.Item> items = list.Elements<Privacy.Item>().ToList();
            if (items.Count == 0)
            {
                if (!account.Lists.ContainsKey(list.Name))
                    return ErrorCondition.ItemNotFound;
                // A list another session applies can't be removed (XEP-0016, 2.8).
                if (others.Any(s => Applied(s, account) == list.Name))
                    return ErrorCondition.Conflict;
                account.Lists.Remove(list.Name);
                if (account.Default == list.Name)
                    account.Default = null;
                string mine;
                if (active.TryGetValue(session, out mine) && mine == list.Name)
                    active.Remove(session);
                return null;
            }
            var orders = new HashSet<uint>();
            foreach (Privacy.Item item in items)
            {
                string type = item.GetAttribute("type"), action = item.GetAttribute("action");
                uint order;
                if ((type != null && type != "jid" && type != "group" && type != "subscription") || (action != "allow" && action != "deny")
                    || !uint.TryParse(item.GetAttribute("order"), out order) || !orders.Add(order) || (type != null && item.Val == null)
                    || (type == "subscription" && !Subscriptions.Contains(item.Val)) || (type == "jid" && ToJid(item.Val) == null))
                    return ErrorCondition.BadRequest;
                if (type == "group" && !contacts.Any(c => c.Item3.Contains(item.Val)))
                    return ErrorCondition.ItemNotFound;
            }
            account.Lists[list.Name] = items.OrderBy(i => (uint)i.Order).ToList();
            return null;
        }

        private static Jid ToJid(string value)
        {
            try { return new Jid(value); }
            catch (Exception) { return null; }
        }

        /// <summary>The name of the list that applies to session: its active list, else the default.</summary>
        private string Applied(ClientSession session, Account account)
        {
            string name;
            return active.TryGetValue(session, out name) ? name : account.Default;
        }

        public override bool AllowDelivery(ClientSession target, Stanza stanza)
        {
            Jid from;
            try { from = stanza.From; }
            catch (Exception) { return true; }
            // A user's own resources always reach each other.
            if (from == null || target.Jid == null || from.Bare == target.Jid.Bare)
                return true;
            var presence = stanza as Client.Presence;
            bool notification = presence != null && (presence.Type == PresenceType.Available || presence.Type == PresenceType.Unavailable);
            // Only presence notifications are presence-in and presence-out; other presence only
            // meets the rules that cover every kind.
            Privacy.Stanza kind = stanza is Client.Message ? Privacy.Stanza.Message : stanza is Client.Iq ? Privacy.Stanza.Iq
                : notification ? Privacy.Stanza.IncomingPresence : Privacy.Stanza.All;
            ClientSession sender = Server.FindBound(from);
            bool allowed = Allows(target, from, kind)
                && (!notification || sender == null || Allows(sender, target.Jid, Privacy.Stanza.OutgoingPresence));
            // A blocked iq get or set is answered as a client without the feature would answer it.
            if (!allowed && stanza is Client.Iq && sender != null)
                Server.ReplyError(sender, stanza, ErrorCondition.ServiceUnavailable, ErrorType.Cancel);
            return allowed;
        }

        /// <summary>Whether the list that applies to owner lets a stanza of kind from other pass.</summary>
        private bool Allows(ClientSession owner, Jid other, Privacy.Stanza kind)
        {
            List<Privacy.Item> rules;
            lock (sync)
            {
                Account account;
                string name = accounts.TryGetValue(owner.Jid.Bare, out account) ? Applied(owner, account) : null;
                if (name == null || !account.Lists.TryGetValue(name, out rules))
                    return true;
            }
            var contact = Roster.ContactsOf(owner.Jid.Bare).FirstOrDefault(c => c.Item1 == other.Bare);
            foreach (Privacy.Item rule in rules)
            {
                Privacy.Stanza covers = rule.Stanza;
                if (covers != Privacy.Stanza.All && (covers & kind) == 0)
                    continue;
                Jid jid = rule.Type == Privacy.Type.Jid ? new Jid(rule.Val) : null;
                bool matches = rule.Type == Privacy.Type.Jid ? (jid.User == null || jid.User == other.User) && jid.Server == other.Server
                        && (jid.Resource == null || jid.Resource == other.Resource)
                    : rule.Type == Privacy.Type.Group ? contact != null && contact.Item3.Contains(rule.Val)
                    : rule.Type == Privacy.Type.Subscription ? rule.Val == (contact == null ? "none" : contact.Item2.ToString().ToLower())
                    : true;
                if (matches)
                    return rule.Action == Privacy.Action.Allow;
            }
            return true;
        }
    }
}
