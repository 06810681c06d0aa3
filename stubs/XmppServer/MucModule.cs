// The stand-in XMPP server for the library's tests and example: a plain multi-user chat service
// (XEP-0045) on the subdomain "conference." + the server's domain. The first to enter a room
// creates and owns it; the room stays locked until its owner submits the configuration or asks for
// an instant room. It keeps the occupants (nick, role, session), the affiliations by bare Jid, the
// subject, a password and the last messages, broadcasts presence with the muc#user item and
// status codes, groupchat messages and subject changes, applies the admin and owner requests and
// passes mediated invitations and declines on. Disco lists the service and its open rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Muc;
using Matrix.Xmpp.XData;
using Admin = Matrix.Xmpp.Muc.Admin;
using Client = Matrix.Xmpp.Client;
using Disco = Matrix.Xmpp.Disco;
using MucUser = Matrix.Xmpp.Muc.User;
using Owner = Matrix.Xmpp.Muc.Owner;

namespace Matrix.Stubs
{
    internal sealed class MucModule : ServerModule
    {
        // Status codes (XEP-0045, 15.6): presence of oneself, room created, banned, new nick, kicked.
        private const int Self = 110, Created = 201, Banned = 301, NewNick = 303, Kicked = 307;
        private const string RoomName = "muc#roomconfig_roomname", MembersOnly = "muc#roomconfig_membersonly",
            Moderated = "muc#roomconfig_moderatedroom", PasswordProtected = "muc#roomconfig_passwordprotectedroom",
            Secret = "muc#roomconfig_roomsecret";
        private const int HistorySize = 20;

        private sealed class Occupant
        {
            public string Nick;
            public ClientSession Session;
            public Role Role;
            public Client.Presence Presence;
        }

        private sealed class Room
        {
            public Jid Jid;
            public bool Locked = true;
            public string Name, Password, Subject;
            public Jid SubjectFrom;
            public bool MembersOnly, Moderated;
            public readonly List<Occupant> Occupants = new List<Occupant>();
            public readonly Dictionary<string, Affiliation> Affiliations = new Dictionary<string, Affiliation>();
            public readonly List<Client.Message> History = new List<Client.Message>();

            public Affiliation AffiliationOf(Jid jid)
            {
                Affiliation affiliation;
                return Affiliations.TryGetValue(jid.Bare, out affiliation) ? affiliation : Affiliation.None;
            }

            public Occupant Find(string nick)
            {
                return Occupants.FirstOrDefault(o => o.Nick == nick);
            }

            public Occupant Find(ClientSession session)
            {
                return Occupants.FirstOrDefault(o => o.Session == session);
            }

            public Jid OccupantJid(string nick)
            {
                return new Jid(Jid.Bare) { Resource = nick };
            }

            /// <summary>The role an affiliation gives on entering (XEP-0045, 5.1.2).</summary>
            public Role RoleFor(Affiliation affiliation)
            {
                return affiliation >= Affiliation.Admin ? Role.Moderator
                    : Moderated && affiliation < Affiliation.Member ? Role.Visitor : Role.Participant;
            }
        }

        /// <summary>A request the service refuses, with the error it answers.</summary>
        private sealed class Refused : Exception
        {
            public readonly ErrorCondition Condition;
            public readonly ErrorType Type;

            public Refused(ErrorCondition condition, ErrorType type)
            {
                Condition = condition;
                Type = type;
            }
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        public MucModule(XmppServer server) : base(server)
        {
        }

        private string Service
        {
            get { return "conference." + Server.Domain; }
        }

        private static string ConfigFormType
        {
            get { return new X().Name.NamespaceName + "#roomconfig"; }
        }

        public override bool OnElement(ClientSession session, XmppXElement element)
        {
            var stanza = element as Stanza;
            var iq = element as Client.Iq;
            // Disco queries are the disco module's, which asks this one (AddDiscoInfo/AddDiscoItems).
            if (stanza == null || session.Jid == null || iq != null && (iq.Query is Disco.Info || iq.Query is Disco.Items))
                return false;
            Jid to;
            try { to = stanza.To; }
            catch (Exception) { return false; }
            if (to == null || to.Server != Service)
                return false;

            lock (sync)
            {
                Room room = null;
                if (!string.IsNullOrEmpty(to.User))
                    rooms.TryGetValue(to.Bare, out room);
                try
                {
                    // Messages and IQs sent to an occupant's full Jid are refused with
                    // feature-not-implemented in this stub, whereas XEP-0045 has the room route
                    // them to that occupant as private messages.
                    if (stanza is Client.Presence)
                        OnPresence(session, (Client.Presence)stanza, to, room);
                    else if (room == null)
                        throw new Refused(ErrorCondition.ItemNotFound, ErrorType.Cancel);
                    else if (to.Resource != null)
                        throw new Refused(ErrorCondition.FeatureNotImplemented, ErrorType.Cancel);
                    else if (stanza is Client.Message)
                        OnMessage(session, (Client.Message)stanza, room);
                    else if (iq != null)
                        OnIq(session, iq, room);
                }
                catch (Refused refused)
                {
                    if (stanza is Client.Presence)
                    {
                        var error = new Client.Presence { Type = PresenceType.Error, From = to, To = session.Jid };
                        error.Add(new Client.Error(refused.Condition, refused.Type));
                        session.Send(error);
                    }
                    else
                        Server.ReplyError(session, stanza, refused.Condition, refused.Type);
                }
            }
            return true;
        }

        public override void OnSessionEnded(ClientSession session)
        {
            lock (sync)
                foreach (Room room in rooms.Values.ToList())
                {
                    Occupant occupant = room.Find(session);
                    if (occupant != null)
                        Leave(room, occupant);
                }
        }

        #region presence
        private void OnPresence(ClientSession session, Client.Presence presence, Jid to, Room room)
        {
            Occupant self = room == null ? null : room.Find(session);
            if (presence.Type == PresenceType.Unavailable)
            {
                if (self != null)
                    Leave(room, self);
                return;
            }
            if (presence.Type != PresenceType.Available)
                return;
            // An occupant may update its presence at the bare room Jid; entering needs a nick.
            string nick = to.Resource ?? (self == null ? null : self.Nick);
            if (string.IsNullOrEmpty(to.User) || string.IsNullOrEmpty(nick))
                throw new Refused(ErrorCondition.JidMalformed, ErrorType.Modify);
            if (self == null)
                Enter(session, presence, to, room);
            else if (self.Nick != nick)
            {
                if (room.Find(nick) != null)
                    throw new Refused(ErrorCondition.Conflict, ErrorType.Cancel);
                Broadcast(room, self, PresenceType.Unavailable, nick, NewNick);
                self.Nick = nick;
                self.Presence = presence;
                Broadcast(room, self, PresenceType.Available, null);
            }
            else
            {
                self.Presence = presence;
                Broadcast(room, self, PresenceType.Available, null);
            }
        }

        private void Enter(ClientSession session, Client.Presence presence, Jid to, Room room)
        {
            bool created = room == null;
            if (created)
            {
                room = new Room { Jid = new Jid(to.Bare) };
                room.Affiliations[session.Jid.Bare] = Affiliation.Owner;
                rooms.Add(to.Bare, room);
            }
            Affiliation affiliation = room.AffiliationOf(session.Jid);
            var x = presence.Element<X>();
            if (room.Locked && affiliation != Affiliation.Owner)
                throw new Refused(ErrorCondition.ItemNotFound, ErrorType.Cancel);
            if (affiliation == Affiliation.Outcast)
                throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
            if (room.MembersOnly && affiliation == Affiliation.None)
                throw new Refused(ErrorCondition.RegistrationRequired, ErrorType.Auth);
            if (room.Password != null && (x == null || x.Password != room.Password))
                throw new Refused(ErrorCondition.NotAuthorized, ErrorType.Auth);
            if (room.Find(to.Resource) != null)
                throw new Refused(ErrorCondition.Conflict, ErrorType.Cancel);

            var occupant = new Occupant { Nick = to.Resource, Session = session, Role = room.RoleFor(affiliation), Presence = presence };
            foreach (Occupant other in room.Occupants)
                session.Deliver(OccupantPresence(room, other, occupant, PresenceType.Available, null));
            room.Occupants.Add(occupant);
            if (created)
                session.Deliver(OccupantPresence(room, occupant, occupant, PresenceType.Available, null, Created));
            else
                Broadcast(room, occupant, PresenceType.Available, null);

            // The newest messages that fit the characters asked for, then the subject (7.2.15).
            int max = x == null || x.History == null ? -1 : x.History.MaxCharacters;
            // This stub honours only the maxchars history limit; the maxstanzas, seconds and since
            // limits of XEP-0045 are ignored, and the room never keeps more than HistorySize (20)
            // messages.
            int chars = 0;
            var history = new List<Client.Message>();
            for (int i = room.History.Count - 1; i >= 0; i--)
            {
                chars += room.History[i].ToString(false).Length;
                if (max >= 0 && chars > max)
                    break;
                history.Insert(0, room.History[i]);
            }
            foreach (Client.Message message in history)
                session.Deliver(Copy(message, message.From, session.Jid));
            session.Deliver(new Client.Message
            {
                Type = MessageType.GroupChat,
                From = room.SubjectFrom ?? room.Jid,
                To = session.Jid,
                Subject = room.Subject ?? string.Empty
            });
        }

        /// <summary>Takes the occupant out with its unavailable presence to every occupant; the
        /// last one out ends the room.</summary>
        private void Leave(Room room, Occupant occupant, params int[] codes)
        {
            occupant.Role = Role.None;
            Broadcast(room, occupant, PresenceType.Unavailable, null, codes);
            room.Occupants.Remove(occupant);
            if (room.Occupants.Count == 0)
                rooms.Remove(room.Jid.Bare);
        }

        /// <summary>The presence of occupant to every occupant, with the self code to itself.</summary>
        private void Broadcast(Room room, Occupant occupant, PresenceType type, string newNick, params int[] codes)
        {
            foreach (Occupant receiver in room.Occupants.ToList())
                receiver.Session.Deliver(OccupantPresence(room, occupant, receiver, type, newNick, codes));
        }

        /// <summary>
        /// The presence of occupant as receiver sees it: its show and status, and the muc#user item
        /// with the real Jid for moderators and the occupant itself (a semi-anonymous room).
        /// </summary>
        private static Client.Presence OccupantPresence(Room room, Occupant occupant, Occupant receiver, PresenceType type, string newNick, params int[] codes)
        {
            var presence = new Client.Presence(type) { From = room.OccupantJid(occupant.Nick), To = receiver.Session.Jid };
            if (type == PresenceType.Available)
            {
                presence.Show = occupant.Presence.Show;
                if (occupant.Presence.Status != null)
                    presence.Status = occupant.Presence.Status;
            }
            var item = new MucUser.Item { Affiliation = room.AffiliationOf(occupant.Session.Jid), Role = occupant.Role };
            if (receiver.Role == Role.Moderator || receiver == occupant)
                item.Jid = occupant.Session.Jid;
            if (newNick != null)
                item.Nickname = newNick;
            var x = new MucUser.X { Item = item };
            if (receiver == occupant)
                x.AddStatus(new MucUser.Status(Self));
            foreach (int code in codes)
                x.AddStatus(new MucUser.Status(code));
            presence.Add(x);
            return presence;
        }
        #endregion

        #region messages
        private void OnMessage(ClientSession session, Client.Message message, Room room)
        {
            Occupant self = room.Find(session);
            if (message.Type == MessageType.GroupChat)
            {
                if (self == null)
                    throw new Refused(ErrorCondition.NotAcceptable, ErrorType.Modify);
                // Only moderators change the subject; visitors have no voice.
                bool subject = message.Subject != null && message.Body == null;
                if (subject ? self.Role != Role.Moderator : self.Role == Role.Visitor)
                    throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
                Jid from = room.OccupantJid(self.Nick);
                if (subject)
                {
                    room.Subject = message.Subject;
                    room.SubjectFrom = from;
                }
                else
                {
                    Client.Message kept = Copy(message, from, null);
                    kept.Add(new Matrix.Xmpp.Delay.Delay(DateTime.UtcNow, room.Jid));
                    room.History.Add(kept);
                    if (room.History.Count > HistorySize)
                        room.History.RemoveAt(0);
                }
                foreach (Occupant receiver in room.Occupants)
                    receiver.Session.Deliver(Copy(message, from, receiver.Session.Jid));
                return;
            }

            var x = message.Element<MucUser.X>();
            if (x == null || message.Type == MessageType.Error)
                throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
            // Invitations come from an occupant, and carry the room's password to the invitee.
            if (x.GetInvites().Any() && self == null)
                throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
            foreach (MucUser.Invite invite in x.GetInvites())
            {
                var passed = new MucUser.Invite { From = session.Jid, Continue = invite.Continue };
                if (invite.Reason != null)
                    passed.Reason = invite.Reason;
                var carried = new MucUser.X();
                carried.AddInvite(passed);
                if (room.Password != null)
                    carried.Password = room.Password;
                PassOn(room, invite.To, carried);
            }
            if (x.Decline != null)
            {
                var decline = new MucUser.Decline { From = new Jid(session.Jid.Bare) };
                if (x.Decline.Reason != null)
                    decline.Reason = x.Decline.Reason;
                PassOn(room, x.Decline.To, new MucUser.X { Decline = decline });
            }
        }

        /// <summary>A message from the room carrying x to jid's session (or all sessions of a bare Jid).</summary>
        private void PassOn(Room room, Jid jid, MucUser.X x)
        {
            if (jid == null)
                throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
            var message = new Client.Message { From = room.Jid, To = jid };
            message.Add(x);
            ClientSession target = jid.Resource != null ? Server.FindBound(jid) : null;
            foreach (ClientSession session in target != null ? new List<ClientSession> { target } : Server.SessionsOf(jid))
                session.Deliver(message);
        }

        private static Client.Message Copy(Client.Message message, Jid from, Jid to)
        {
            var copy = (Client.Message)XmppXElement.LoadXml(message.ToString(false));
            copy.From = from;
            copy.To = to;
            return copy;
        }
        #endregion

        #region admin and owner
        private void OnIq(ClientSession session, Client.Iq iq, Room room)
        {
            if (iq.Type != IqType.Get && iq.Type != IqType.Set)
                return;
            var result = new Client.Iq { Type = IqType.Result, Id = iq.Id, From = room.Jid, To = session.Jid };
            if (iq.Query is Admin.AdminQuery && iq.Type == IqType.Get)
                result.Add(AdminList(session, (Admin.AdminQuery)iq.Query, room));
            else if (iq.Query is Admin.AdminQuery)
                ApplyAdmin(session, ((Admin.AdminQuery)iq.Query).GetItems().ToList(), room);
            else if (iq.Query is Owner.OwnerQuery)
            {
                if (room.AffiliationOf(session.Jid) != Affiliation.Owner)
                    throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
                var query = (Owner.OwnerQuery)iq.Query;
                if (iq.Type == IqType.Get)
                    result.Add(new Owner.OwnerQuery { XData = ConfigForm(room) });
                else if (query.Destroy != null)
                    Destroy(room, query.Destroy);
                else if (query.XData != null && query.XData.Type == FormType.Cancel)
                {
                    // Cancelling the configuration of a new room ends it (10.1.2).
                    if (room.Locked)
                        Destroy(room, new Owner.Destroy());
                }
                else if (query.XData != null && query.XData.Type == FormType.Submit)
                    Configure(room, query.XData);
                else
                    throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
            }
            else
                throw new Refused(ErrorCondition.FeatureNotImplemented, ErrorType.Cancel);
            session.Send(result);
        }

        /// <summary>The occupants with the role asked for (for moderators), or the users with the
        /// affiliation asked for (for admins and owners).</summary>
        private static Admin.AdminQuery AdminList(ClientSession session, Admin.AdminQuery query, Room room)
        {
            Admin.Item asked = query.GetItems().FirstOrDefault();
            if (asked == null || asked.Role == Role.None && asked.Affiliation == Affiliation.None)
                throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
            Occupant self = room.Find(session);
            if (asked.Role != Role.None ? self == null || self.Role != Role.Moderator : room.AffiliationOf(session.Jid) < Affiliation.Admin)
                throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
            var list = new Admin.AdminQuery();
            if (asked.Role != Role.None)
                foreach (Occupant o in room.Occupants.Where(o => o.Role == asked.Role))
                    list.AddItem(new Admin.Item(o.Role) { Affiliation = room.AffiliationOf(o.Session.Jid), Nickname = o.Nick, Jid = o.Session.Jid });
            else
                foreach (KeyValuePair<string, Affiliation> pair in room.Affiliations.Where(p => p.Value == asked.Affiliation))
                    list.AddItem(new Admin.Item(pair.Value) { Jid = new Jid(pair.Key) });
            return list;
        }

        /// <summary>
        /// Role changes by nick (moderators; admins and owners keep their voice) and affiliation
        /// changes by Jid or nick (admins; owners for admin and owner): all are checked before any
        /// is applied. No role kicks, outcast bans: the occupant leaves with 307 or 301.
        /// </summary>
        private void ApplyAdmin(ClientSession session, List<Admin.Item> items, Room room)
        {
            Occupant self = room.Find(session);
            Affiliation mine = room.AffiliationOf(session.Jid);
            var changes = new List<Action>();
            foreach (Admin.Item item in items)
            {
                Occupant target = item.Nickname == null ? null : room.Find(item.Nickname);
                if (item.HasAttribute("role"))
                {
                    if (self == null || self.Role != Role.Moderator)
                        throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
                    if (target == null)
                        throw new Refused(ErrorCondition.ItemNotFound, ErrorType.Cancel);
                    if (room.AffiliationOf(target.Session.Jid) >= Affiliation.Admin && item.Role != Role.Moderator)
                        throw new Refused(ErrorCondition.NotAllowed, ErrorType.Cancel);
                    Role role = item.Role;
                    changes.Add(() =>
                    {
                        if (role == Role.None)
                            Leave(room, target, Kicked);
                        else
                        {
                            target.Role = role;
                            Broadcast(room, target, PresenceType.Available, null);
                        }
                    });
                }
                else if (item.HasAttribute("affiliation"))
                {
                    Jid user = item.Jid ?? (target == null ? null : target.Session.Jid);
                    if (user == null)
                        throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
                    Affiliation affiliation = item.Affiliation;
                    bool high = affiliation >= Affiliation.Admin || room.AffiliationOf(user) >= Affiliation.Admin;
                    if (mine < (high ? Affiliation.Owner : Affiliation.Admin))
                        throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
                    string bare = user.Bare;
                    changes.Add(() =>
                    {
                        if (affiliation == Affiliation.None)
                            room.Affiliations.Remove(bare);
                        else
                            room.Affiliations[bare] = affiliation;
                        foreach (Occupant o in room.Occupants.Where(o => o.Session.Jid.Bare == bare).ToList())
                        {
                            if (affiliation == Affiliation.Outcast)
                                Leave(room, o, Banned);
                            else
                            {
                                o.Role = room.RoleFor(affiliation);
                                Broadcast(room, o, PresenceType.Available, null);
                            }
                        }
                    });
                }
                else
                    throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
            }
            changes.ForEach(change => change());
        }

        private static Data ConfigForm(Room room)
        {
            var form = new Data(FormType.Form);
            form.AddField(new Field("FORM_TYPE", ConfigFormType) { Type = FieldType.Hidden });
            form.AddField(new Field(RoomName, room.Name ?? string.Empty) { Type = FieldType.TextSingle });
            foreach (Tuple<string, bool> flag in new[] { Tuple.Create(MembersOnly, room.MembersOnly), Tuple.Create(Moderated, room.Moderated), Tuple.Create(PasswordProtected, room.Password != null) })
            {
                var field = new Field { Var = flag.Item1, Type = FieldType.Boolean };
                field.Add(new Value(flag.Item2));
                form.AddField(field);
            }
            form.AddField(new Field(Secret, room.Password ?? string.Empty) { Type = FieldType.TextPrivate });
            return form;
        }

        /// <summary>Applies the fields submitted (an empty form keeps the defaults: an instant
        /// room) and unlocks the room.</summary>
        private static void Configure(Room room, Data form)
        {
            bool protect = room.Password != null;
            string secret = room.Password;
            // Only the room name, members-only, moderated, password-protected and secret fields
            // take effect here. Every other XEP-0045 room configuration field is ignored, and
            // ConfigForm offers no others.
            foreach (Field field in form.GetFields())
            {
                string value = field.GetValue();
                bool on = value == new Value(true).Value || value == "1" || value == "true";
                switch (field.Var)
                {
                    case RoomName: room.Name = value; break;
                    case MembersOnly: room.MembersOnly = on; break;
                    case Moderated: room.Moderated = on; break;
                    case PasswordProtected: protect = on; break;
                    case Secret: secret = value; break;
                }
            }
            room.Password = protect && !string.IsNullOrEmpty(secret) ? secret : null;
            room.Locked = false;
        }

        /// <summary>Every occupant gets its unavailable presence with the destroy notice, with the
        /// alternative room and reason of the request; then the room is gone.</summary>
        private void Destroy(Room room, Owner.Destroy destroy)
        {
            foreach (Occupant occupant in room.Occupants)
            {
                occupant.Role = Role.None;
                Client.Presence presence = OccupantPresence(room, occupant, occupant, PresenceType.Unavailable, null);
                var notice = new MucUser.Destroy { Jid = destroy.Jid };
                if (destroy.Reason != null)
                    notice.Reason = destroy.Reason;
                presence.Element<MucUser.X>().Destroy = notice;
                occupant.Session.Deliver(presence);
            }
            rooms.Remove(room.Jid.Bare);
        }
        #endregion

        #region disco
        public override void AddDiscoInfo(Jid jid, Disco.Info info)
        {
            lock (sync)
            {
                Room room;
                rooms.TryGetValue(jid.ToString(), out room);
                if (info.Node != null || jid.ToString() != Service && (room == null || room.Locked))
                    return;
                info.AddIdentity(new Disco.Identity("text", room == null ? null : room.Name, "conference"));
                // Rooms report only the MUC namespace as a feature in this stub, not the muc_ room
                // features (such as password-protected or members-only) that XEP-0045 has rooms
                // list.
                info.AddFeature(new Disco.Feature(new X().Name.NamespaceName));
            }
        }

        public override void AddDiscoItems(Jid jid, Disco.Items items)
        {
            if (items.Node != null)
                return;
            if (jid.ToString() == Server.Domain)
                items.AddItem(new Disco.Item { Jid = new Jid(Service) });
            if (jid.ToString() == Service)
                lock (sync)
                    foreach (Room room in rooms.Values.Where(r => !r.Locked))
                        items.AddItem(new Disco.Item { Jid = room.Jid, Name = room.Name });
        }
        #endregion
    }
}
