/*
 * Exercises multi-user chat against a live server through three logged-in clients, each with its
 * own MucManager. Every test starts with alice creating the same room as its owner, then drives
 * the other clients into it and checks the presences, messages and IQ replies that come back.
 * Expect subscribes temporary presence and message handlers, runs an action, returns the first
 * matching stanza and then removes the handlers. Reply turns a callback-style IQ request into its
 * reply. xUnit builds a new instance for each test and disposes it afterwards, so every test opens
 * its own sessions through a fresh Login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Disco;
using Matrix.Xmpp.Muc;
using Matrix.Xmpp.Muc.Admin;
using Matrix.Xmpp.Muc.Owner;
using Matrix.Xmpp.XData;
using Xunit;
using Error = Matrix.Xmpp.Client.Error;
using Iq = Matrix.Xmpp.Client.Iq;
using Message = Matrix.Xmpp.Client.Message;
using Presence = Matrix.Xmpp.Client.Presence;

namespace Matrix.Tests
{
    public class MucTests : IDisposable
    {
        /// <summary>
        /// Shared by all tests. Room.Server is the conference service, which the disco test expects
        /// to find among the domain's items.
        /// </summary>
        private static readonly Jid Room = new Jid("lounge@conference." + Login.Domain);
        private readonly Login login = new Login();
        private readonly XmppClient alice, bob, carol;
        private readonly MucManager ma, mb, mc;

        public MucTests()
        {
            alice = login.Open(login.Client("alice", "Secret1"));
            bob = login.Open(login.Client("bob", "Secret2"));
            carol = login.Open(login.Client("carol", "Secret3"));
            // ma, mb and mc wrap alice, bob and carol, in that order. Room operations go through
            // them, while Expect listens on the clients themselves.
            ma = new MucManager(alice);
            mb = new MucManager(bob);
            mc = new MucManager(carol);
        }

        public void Dispose()
        {
            login.Dispose();
        }

        /// <summary>
        /// A bare Jid with no resource. Tests compare it with real Jids that the room reports,
        /// after stripping any resource from those.
        /// </summary>
        private static Jid Bare(string user)
        {
            return new Jid(user + "@" + Login.Domain);
        }

        /// <summary>Runs act, then waits for the first presence or message of client that matches.</summary>
        private static T Expect<T>(XmppClient client, Func<T, bool> match, Action act) where T : XmppXElement
        {
            // The handlers are declared outside the lambda so that the finally block can
            // unsubscribe them, even when Await throws. If the lambda never ran, they are still
            // null, and removing a null handler does nothing.
            EventHandler<PresenceEventArgs> onPresence = null;
            EventHandler<MessageEventArgs> onMessage = null;
            try
            {
                return Login.Await<T>(done =>
                {
                    // The `as T` cast lets one helper serve both stanza kinds: for the other kind
                    // the cast gives null, so that handler never completes. Stanzas that don't
                    // match are ignored and the wait goes on.
                    onPresence = (s, e) => { var t = e.Presence as T; if (t != null && match(t)) done(t); };
                    onMessage = (s, e) => { var t = e.Message as T; if (t != null && match(t)) done(t); };
                    client.OnPresence += onPresence;
                    client.OnMessage += onMessage;
                    // act runs only after both handlers are attached, so a reply that arrives at
                    // once is not missed.
                    act();
                });
            }
            finally
            {
                client.OnPresence -= onPresence;
                client.OnMessage -= onMessage;
            }
        }

        /// <summary>
        /// request receives a callback. The IqEventArgs that first reaches it ends the wait, and
        /// its Iq is returned whether its type is Result or Error.
        /// </summary>
        private static Iq Reply(Action<EventHandler<IqEventArgs>> request)
        {
            return Login.Await<IqEventArgs>(done => request((s, e) => done(e))).Iq;
        }

        private static int[] Codes(Presence p)
        {
            // Status codes come back in the order the element lists them. Tests compare whole
            // arrays such as { 110, 201 }, so both order and completeness count.
            return p.Element<Matrix.Xmpp.Muc.User.X>().GetStatuses().Select(s => s.Code).ToArray();
        }

        private static Matrix.Xmpp.Muc.User.Item ItemOf(Presence p)
        {
            return p.Element<Matrix.Xmpp.Muc.User.X>().Item;
        }

        private static Presence Enter(XmppClient client, MucManager muc, string nick, string password = null)
        {
            // Matches any presence from Room/nick. This includes an error presence bounced from
            // that occupant Jid, which is how refused entries reach the tests as a Presence with
            // an Error.
            return Expect<Presence>(client, p => p.From == new Jid(Room + "/" + nick), () => muc.EnterRoom(Room, nick, password));
        }

        /// <summary>Alice creates the room as "Al" and takes it as an instant room.</summary>
        private Presence CreateInstantRoom()
        {
            Presence own = Enter(alice, ma, "Al");
            // Entering creates the room locked. The instant-room request accepts the default
            // configuration and unlocks it, and the assert stops the test if setup fails.
            Assert.Equal(IqType.Result, Reply(cb => ma.RequestInstantRoom(Room, cb)).Type);
            return own;
        }

        [Fact]
        public void InstantRoomShowsPresencesMessagesNickChangeAndSubject()
        {
            Presence own = CreateInstantRoom();
            // In the MUC protocol, 110 marks the occupant's own presence and 201 a newly created
            // room. The creator is owner and moderator.
            Assert.Equal(new[] { 110, 201 }, Codes(own));
            Assert.Equal(Affiliation.Owner, ItemOf(own).Affiliation);
            Assert.Equal(Role.Moderator, ItemOf(own).Role);

            Presence bobSeen = null;
            // The outer Expect subscribes on bob before the inner one subscribes on alice and
            // makes bob enter. Bob's view of Al can arrive before or after alice sees Bo, and
            // neither is missed; bobSeen is set inside the closure.
            Presence aliceSeen = Expect<Presence>(bob, p => p.From.Resource == "Al",
                () => bobSeen = Expect<Presence>(alice, p => p.From.Resource == "Bo", () => mb.EnterRoom(Room, "Bo")));
            Assert.Equal(Role.Participant, ItemOf(bobSeen).Role);
            // A moderator sees real Jids, a participant does not.
            Assert.Equal(Bare("bob"), new Jid(ItemOf(bobSeen).Jid.Bare));
            Assert.Null(ItemOf(aliceSeen).Jid);

            Message hi = Expect<Message>(alice, m => m.Body == "hi",
                () => bob.Send(new Message { To = Room, Type = MessageType.GroupChat, Body = "hi" }));
            Assert.Equal(new Jid(Room + "/Bo"), hi.From);

            // A nick change arrives as an unavailable presence from the old nick. It carries the
            // new nick in its item and status 303.
            Presence renamed = Expect<Presence>(alice, p => p.Type == PresenceType.Unavailable, () => mb.ChangeNickname(Room, "Bob"));
            Assert.Equal("Bo", renamed.From.Resource);
            Assert.Equal("Bob", ItemOf(renamed).Nickname);
            Assert.Contains(303, Codes(renamed));

            // The subject change reaches other occupants from the occupant Jid of the one who
            // changed it.
            Message subject = Expect<Message>(bob, m => m.Subject == "Plans", () => ma.ChangeSubject(Room, "Plans"));
            Assert.Equal(new Jid(Room + "/Al"), subject.From);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HistoryComesBeforeTheSubjectUnlessDisabled(bool disableHistory)
        {
            CreateInstantRoom();
            // Alice waits for the room to echo her own message, so the room has it before bob
            // enters.
            Expect<Message>(alice, m => m.Body == "hi", () => alice.Send(new Message { To = Room, Type = MessageType.GroupChat, Body = "hi" }));
            var received = new List<Message>();
            // This handler is never removed. It collects everything bob receives from here on,
            // including the subject message, which has no body.
            bob.OnMessage += (s, e) => received.Add(e.Message);
            // The wait ends on the subject, which comes after any history.
            Expect<Message>(bob, m => m.Subject != null, () => mb.EnterRoom(Room, "Bo", disableHistory));
            // Example: with history, received holds "hi" followed by null, the stored message and
            // then the subject. With history disabled, only the null-bodied subject arrives.
            Assert.Equal(disableHistory ? new string[] { null } : new[] { "hi", null }, received.Select(m => m.Body));
            // Only a history copy carries a Delay element, so received[0] has one exactly when
            // history was sent.
            Assert.Equal(!disableHistory, received[0].Element<Matrix.Xmpp.Delay.Delay>() != null);
        }

        [Fact]
        public void MediatedInviteAndDeclineRaiseTheEventsAndADirectInviteArrives()
        {
            CreateInstantRoom();
            // Mediated invite: alice sends it through the room. Carol's OnInvite fires with a
            // message from the room's bare Jid, and the handler is attached before the invite is
            // sent.
            Message invite = Login.Await<MessageEventArgs>(done =>
            {
                mc.OnInvite += (s, e) => done(e);
                ma.Invite(Bare("carol"), Room, "join us");
            }).Message;
            Assert.Equal(Room, invite.From);
            // Single also asserts that the message carries exactly one invite.
            var invitation = invite.Element<Matrix.Xmpp.Muc.User.X>().GetInvites().Single();
            Assert.Equal("join us", invitation.Reason);

            Message decline = Login.Await<MessageEventArgs>(done =>
            {
                ma.OnDeclineInvite += (s, e) => done(e);
                // The decline is addressed to the Jid that the room put into the invite's From.
                mc.DeclineInvite(invitation.From, Room, "busy");
            }).Message;
            // The room stamps carol's bare Jid on the decline it forwards to alice.
            Assert.Equal(Bare("carol"), decline.Element<Matrix.Xmpp.Muc.User.X>().Decline.From);
            Assert.Equal("busy", decline.Element<Matrix.Xmpp.Muc.User.X>().Decline.Reason);

            Message direct = Login.Await<MessageEventArgs>(done =>
            {
                mb.OnInvite += (s, e) => done(e);
                // A direct invite bypasses the room. It carries a Conference element with the room
                // Jid and password, and bob's OnInvite still fires.
                ma.DirectInvite(Bare("bob"), Room, "come", "pw");
            }).Message;
            Assert.Equal(Room, direct.Element<Conference>().Jid);
            Assert.Equal("pw", direct.Element<Conference>().Password);
        }

        [Fact]
        public void VoiceMembershipKickAndBan()
        {
            CreateInstantRoom();
            Enter(bob, mb, "Bo");
            Enter(carol, mc, "Ca");
            Assert.Equal(IqType.Result, Reply(cb => ma.GrantVoice(Room, "Bo", cb)).Type);
            // Voice is granted by nickname, membership by bare Jid. Alice is owner, not member, so
            // the member list then holds bob only.
            Assert.Equal(IqType.Result, Reply(cb => ma.GrantMembership(Room, Bare("bob"), null, cb)).Type);
            Iq members = Reply(cb => ma.RequestMemberList(Room, cb));
            Assert.Equal(new[] { Bare("bob") }, members.Element<AdminQuery>().GetItems().Select(i => i.Jid));

            // Bob receives his own unavailable presence, with 110 for self and 307 for kicked.
            Presence kicked = Expect<Presence>(bob, p => p.Type == PresenceType.Unavailable, () => ma.KickUser(Room, "Bo"));
            Assert.Equal(new[] { 110, 307 }, Codes(kicked));
            // The filter checks From.Resource because carol has also received Bo's unavailable
            // presence from the kick. 301 marks a ban.
            Presence banned = Expect<Presence>(carol, p => p.Type == PresenceType.Unavailable && p.From.Resource == "Ca", () => ma.BanUser(Room, Bare("carol")));
            Assert.Equal(new[] { 110, 301 }, Codes(banned));
            // The ban stays on carol's bare Jid, so entering again yields an error presence with
            // forbidden.
            Presence refused = Expect<Presence>(carol, p => p.Type == PresenceType.Error, () => mc.EnterRoom(Room, "Ca"));
            Assert.Equal(ErrorCondition.Forbidden, refused.Error.Condition);
        }

        [Fact]
        public void ConfigurationPasswordAndDestroy()
        {
            CreateInstantRoom();
            Enter(bob, mb, "Bo");
            // The owner asks for the configuration and gets a form whose fields include the room
            // secret.
            Data form = Reply(cb => ma.RequestRoomConfiguration(Room, cb)).Element<OwnerQuery>().XData;
            Assert.Equal(FormType.Form, form.Type);
            Assert.NotNull(form.GetField("muc#roomconfig_roomsecret"));

            // The submitted form holds only the two fields being changed: password protection on,
            // and the secret.
            var submit = new Data(FormType.Submit);
            submit.AddField(new Field("muc#roomconfig_passwordprotectedroom", "1"));
            submit.AddField(new Field("muc#roomconfig_roomsecret", "pw"));
            Assert.Equal(IqType.Result, Reply(cb => ma.SubmitRoomConfiguration(Room, submit, cb)).Type);
            // A wrong password yields an error presence from Room/Ca with not-authorized, and the
            // right one lets carol in.
            Presence refused = Enter(carol, mc, "Ca", "wrong");
            Assert.Equal(ErrorCondition.NotAuthorized, refused.Error.Condition);
            Assert.Equal(PresenceType.Available, Enter(carol, mc, "Ca", "pw").Type);

            // Destroying the room removes every occupant. Each unavailable presence carries a
            // Destroy element with the given reason.
            Presence gone = Expect<Presence>(bob, p => p.Type == PresenceType.Unavailable, () => ma.DestroyRoom(Room, "closing"));
            Assert.Equal("closing", gone.Element<Matrix.Xmpp.Muc.User.X>().Destroy.Reason);
            // The room is gone: the next to enter creates it anew.
            Assert.Contains(201, Codes(Enter(bob, mb, "Bo")));
        }

        [Fact]
        public void DiscoListsTheServiceAndItsOpenRooms()
        {
            var disco = new DiscoManager(alice);
            // The service Jid is the room Jid's server part, that is, the conference subdomain.
            Jid service = new Jid(Room.Server);
            Func<Jid, Items> items = jid => (Items)Reply(cb => disco.DiscoverItems(jid, cb)).Query;
            // Even before any room exists, the domain's items list the conference service.
            Assert.Contains(service, items(new Jid(Login.Domain)).GetItems().Select(i => i.Jid));
            CreateInstantRoom();
            // A locked room is not listed.
            Expect<Presence>(bob, p => true, () => mb.EnterRoom(new Jid("attic@" + Room.Server), "Bo"));
            // Only Room, unlocked by the instant-room request, is listed. The attic room that bob
            // just created was never configured and stays locked.
            Assert.Equal(new[] { Room }, items(service).GetItems().Select(i => i.Jid));
            var info = (Info)Reply(cb => disco.DiscoverInformation(Room, cb)).Query;
            // The room's disco features include the namespace name of X.
            Assert.Contains(new X().Name.NamespaceName, info.GetFeatures().Select(f => f.Var));
        }

        [Theory]
        [InlineData("locked", ErrorCondition.ItemNotFound)]
        [InlineData("nick taken", ErrorCondition.Conflict)]
        [InlineData("members only", ErrorCondition.RegistrationRequired)]
        public void EnteringIsRefused(string rule, ErrorCondition condition)
        {
            // Alice never requests an instant room here, so in the "locked" case the room stays
            // locked. For the other rules, submitting a configuration unlocks it with members-only
            // on or off.
            Enter(alice, ma, "Al");
            if (rule != "locked")
            {
                var submit = new Data(FormType.Submit);
                submit.AddField(new Field("muc#roomconfig_membersonly", rule == "members only" ? "1" : "0"));
                Reply(cb => ma.SubmitRoomConfiguration(Room, submit, cb));
            }
            // Example: "nick taken" makes bob enter as Al and gets conflict; "members only" keeps
            // non-member bob out with registration-required.
            Presence refused = Enter(bob, mb, rule == "nick taken" ? "Al" : "Bo");
            Assert.Equal(PresenceType.Error, refused.Type);
            Assert.Equal(condition, refused.Error.Condition);
        }

        [Theory]
        [InlineData("participant kicks", ErrorCondition.Forbidden)]
        [InlineData("participant lists members", ErrorCondition.Forbidden)]
        [InlineData("participant changes the subject", ErrorCondition.Forbidden)]
        [InlineData("admin kicks the owner", ErrorCondition.NotAllowed)]
        [InlineData("admin configures", ErrorCondition.Forbidden)]
        public void RequestsBeyondTheRightsAreRefused(string request, ErrorCondition condition)
        {
            CreateInstantRoom();
            Enter(bob, mb, "Bo");
            // For the admin cases, bob is first made admin by bare Jid; that reply is not checked.
            if (request.StartsWith("admin"))
                Reply(cb => ma.GrantAdminPrivileges(Room, Bare("bob"), cb));
            Error error;
            // A refused subject change comes back as an error message, not as an IQ reply, so it
            // is awaited with Expect and its Error element is read.
            if (request == "participant changes the subject")
                error = Expect<Message>(bob, m => m.Type == MessageType.Error, () => mb.ChangeSubject(Room, "mine")).Element<Error>();
            else
                error = Reply(cb =>
                {
                    // Both kick cases kick Al, the owner. A participant gets forbidden, while an
                    // admin is stopped by the owner's higher rank with not-allowed. "participant
                    // lists members" ends with "members", and "admin configures" falls through to
                    // the configuration request.
                    if (request.EndsWith("kicks") || request.EndsWith("owner"))
                        mb.KickUser(Room, "Al", cb);
                    else if (request.EndsWith("members"))
                        mb.RequestMemberList(Room, cb);
                    else
                        mb.RequestRoomConfiguration(Room, cb);
                }).Error;
            Assert.Equal(condition, error.Condition);
        }
    }
}
