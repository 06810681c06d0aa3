/*
 * Covers in-band registration, password change and account removal, roster get, set and push with
 * versioning, and malformed roster sets. It also covers presence subscription approval and denial
 * and roster item exchange, all against a live server through sessions opened by a per-instance
 * Login. LogsIn and Fetch turn client events into blocking results through Login.Await. Fetch
 * collects only the items raised between OnRosterStart and OnRosterEnd and detaches its handlers
 * when it ends. Several fetches on one client therefore never see each other's items or stray
 * pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.RosterItemExchange;
using Matrix.Xmpp.Stream;
using Matrix.Xmpp.Stream.Features;
using Xunit;
using ErrorCondition = Matrix.Xmpp.Base.ErrorCondition;

namespace Matrix.Tests
{
    public class RosterTests : IDisposable
    {
        private readonly Login login = new Login();

        public void Dispose()
        {
            login.Dispose();
        }

        /// <summary>
        /// Bare JID of user at Login.Domain, used both to address contacts and to compare roster
        /// entries.
        /// </summary>
        private static Jid Bare(string user)
        {
            return new Jid(user + "@" + Login.Domain);
        }

        /// <summary>True when user/password logs in, false when SASL fails.</summary>
        private bool LogsIn(string user, string password)
        {
            // Uses a fresh client for every attempt; reaching the end of the initial roster counts
            // as success, and the result is boxed because one Await of object carries either
            // outcome.
            var client = login.Client(user, password);
            var result = Login.Await<object>(done =>
            {
                client.OnRosterEnd += (s, e) => done(true);
                client.OnAuthError += (s, e) => done(false);
                client.Open();
            });
            return (bool)result;
        }

        [Fact]
        public void RegistersLogsInChangesThePasswordAndRemovesTheAccount()
        {
            var client = login.Client("dave", "Pass1");
            // RegisterNewAccount makes the client register before it authenticates; the form
            // handler fills in name and password, and records the username the server offered,
            // which the test expects to be empty.
            client.RegisterNewAccount = true;
            string offered = null;
            client.OnRegisterInformation += (s, e) =>
            {
                offered = e.Register.Username;
                e.Register.Username = "dave";
                e.Register.Password = "Pass1";
            };
            // Checked with a zero timeout: login.Open has returned by then, so OnRegister must
            // already have fired.
            var registered = new ManualResetEvent(false);
            client.OnRegister += (s, e) => registered.Set();
            login.Open(client);
            Assert.True(registered.WaitOne(0));
            Assert.Equal("", offered);

            // After the change the new password logs in and the old one is refused; each check
            // uses a separate session.
            Login.Await<object>(done => { client.OnPasswordChanged += (s, e) => done(e); client.ChangePassword("Pass2"); });
            Assert.True(LogsIn("dave", "Pass2"));
            Assert.False(LogsIn("dave", "Pass1"));

            // Once the account is removed, even the current password fails.
            Login.Await<object>(done => { client.OnAccountRemoved += (s, e) => done(e); client.RemoveAccount(); });
            Assert.False(LogsIn("dave", "Pass2"));
        }

        [Fact]
        public void RegisteringATakenNameEndsInOnRegisterError()
        {
            var client = login.Client("bob", "whatever");
            client.RegisterNewAccount = true;
            // Bob with a capital B must still collide with the existing bob, since XMPP node names
            // are case-folded; the conflict arrives through OnRegisterError.
            client.OnRegisterInformation += (s, e) => { e.Register.Username = "Bob"; e.Register.Password = "x"; };
            IqEventArgs error = Login.Await<IqEventArgs>(done => { client.OnRegisterError += (s, e) => done(e); client.Open(); });
            Assert.Equal(ErrorCondition.Conflict, error.Iq.Error.Condition);
        }

        [Fact]
        public void AddUpdateAndRemoveComeBackAsPushesAndStayInTheRoster()
        {
            var client = login.Client("alice", "Secret1");
            var features = new List<StreamFeatures>();
            // Stream features are collected during login so the test can show that the server
            // advertises roster versioning.
            client.OnStreamFeatures += (s, e) => features.Add((StreamFeatures)e.Stanza);
            login.Open(client);
            Assert.Contains(features, f => f.Element<RosterVersioning>() != null);
            var roster = new RosterManager(client);
            // Waits for the next OnRosterItem after send and detaches its handler at once, so each
            // call consumes exactly one push and later pushes never reach a finished Await.
            Func<Action, RosterEventArgs> push = send => Login.Await<RosterEventArgs>(done =>
            {
                EventHandler<RosterEventArgs> h = null;
                h = (s, e) => { client.OnRosterItem -= h; done(e); };
                client.OnRosterItem += h;
                send();
            });

            RosterEventArgs added = push(() => roster.Add(Bare("bob"), "Bob", new[] { "Friends", "Work" }));
            Assert.Equal(Bare("bob"), added.RosterItem.Jid);
            Assert.Equal("Bob", added.RosterItem.Name);
            Assert.Equal(new[] { "Friends", "Work" }, added.RosterItem.GetGroups());
            // A newly added contact has no subscription in either direction.
            Assert.Equal(Subscription.None, added.RosterItem.Subscription);

            RosterEventArgs updated = push(() => roster.Update(Bare("bob"), "Bobby", "Family"));
            Assert.Equal("Bobby", updated.RosterItem.Name);
            Assert.Equal(new[] { "Family" }, updated.RosterItem.GetGroups());
            // Every roster change must move the version forward; a full fetch without a version
            // then holds only bob, with the updated name.
            Assert.NotEqual(added.Version, updated.Version);
            Assert.Equal(new[] { "Bobby" }, Fetch(client, null).Select(i => i.Name));

            RosterEventArgs removed = push(() => roster.Remove(Bare("bob")));
            // A removal is pushed as an item whose subscription is remove.
            Assert.Equal(Subscription.Remove, removed.RosterItem.Subscription);
            Assert.Empty(Fetch(client, updated.Version));
            // The version the client holds is current: the server answers without items.
            IqEventArgs same = Login.Await<IqEventArgs>(done =>
            {
                // Matches only a result IQ without a query element, which is how the server
                // answers a roster request made at the current version.
                client.OnIq += (s, e) => { if (e.Iq.Type == IqType.Result && e.Iq.Query == null) done(e); };
                client.RequestRoster(removed.Version);
            });
            Assert.Null(same.Iq.Query);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void UpdateWithoutAGroupClearsTheGroups(string group)
        {
            var client = login.Open(login.Client("alice", "Secret1"));
            var roster = new RosterManager(client);
            // Friends is set by Add, and the test waits on Update's own reply callback before
            // fetching; both null and an empty group must leave bob with no groups.
            roster.Add(Bare("bob"), "Bob", "Friends");
            Login.Await<IqEventArgs>(done => roster.Update(Bare("bob"), "Bob", group, (s, e) => done(e)));
            Assert.False(Fetch(client, null).Single().HasGroups);
        }

        /// <summary>Requests the roster (from version) and returns its items.</summary>
        private static List<RosterItem> Fetch(XmppClient client, string version)
        {
            var items = new List<RosterItem>();
            // Set by the start handler and read by the item handler; it needs no reset because end
            // detaches the item handler in the same step.
            bool inResult = false;
            Login.Await<object>(done =>
            {
                // A push still on its way raises OnRosterItem too, but outside OnRosterStart and OnRosterEnd.
                EventHandler<EventArgs> start = (s, e) => inResult = true;
                EventHandler<RosterEventArgs> item = (s, e) => { if (inResult) items.Add(e.RosterItem); };
                EventHandler<EventArgs> end = null;
                // end removes all three handlers before completing, so a later RequestRoster on
                // the same client starts with none of them attached.
                end = (s, e) => { client.OnRosterStart -= start; client.OnRosterItem -= item; client.OnRosterEnd -= end; done(e); };
                client.OnRosterStart += start;
                client.OnRosterItem += item;
                client.OnRosterEnd += end;
                client.RequestRoster(version);
            });
            return items;
        }

        [Theory]
        [InlineData(Subscription.Remove)]
        [InlineData(Subscription.None)]
        public void ARosterSetThatIsNotOneItemOrRemovesNothingIsRefused(Subscription subscription)
        {
            var client = login.Open(login.Client("alice", "Secret1"));
            var iq = new RosterIq(IqType.Set);
            // Remove of an item that is not there, or two items in one set.
            iq.Roster.AddRosterItem(new RosterItem { Jid = Bare("bob"), Subscription = subscription });
            // With remove, bob is not in alice's roster, so the server answers item-not-found;
            // with none, a second item makes the set malformed and the answer is bad-request.
            if (subscription == Subscription.None)
                iq.Roster.AddRosterItem(new RosterItem { Jid = Bare("carol") });
            // Sent through IqFilter so the reply, error included, reaches this callback matched by
            // id.
            IqEventArgs reply = Login.Await<IqEventArgs>(done => client.IqFilter.SendIq(iq, (s, e) => done(e)));
            Assert.Equal(IqType.Error, reply.Iq.Type);
            Assert.Equal(subscription == Subscription.Remove ? ErrorCondition.ItemNotFound : ErrorCondition.BadRequest, reply.Iq.Error.Condition);
        }

        [Fact]
        public void ApprovedSubscriptionsShowInBothRostersAndCarryPresence()
        {
            var alice = login.Open(login.Client("alice", "Secret1"));
            var bob = login.Open(login.Client("bob", "Secret2"));
            var alicePresence = new PresenceManager(alice);
            var bobPresence = new PresenceManager(bob);
            Presence request = null;
            // Bob records the request and approves it in two handlers on the same event; alice
            // approves every request too, which matters when bob subscribes back later.
            bobPresence.OnSubscribe += (s, e) => request = e.Presence;
            bobPresence.OnSubscribe += (s, e) => bobPresence.ApproveSubscriptionRequest(e.Presence.From);
            alicePresence.OnSubscribe += (s, e) => alicePresence.ApproveSubscriptionRequest(e.Presence.From);

            // Approval brings bob's current presence to alice.
            Presence seen = Login.Await<Presence>(done =>
            {
                alicePresence.OnAvailablePresence += (s, e) => done(e.Presence);
                // The request carries a status and a nickname; approval makes the server send
                // bob's current presence to alice, which ends the wait.
                alicePresence.Subscribe(Bare("bob"), "let me in", "Ally");
            });
            Assert.Equal("bob", seen.From.User);
            Assert.Equal(Bare("alice"), request.From);
            Assert.Equal("let me in", request.Status);
            Assert.Equal("Ally", request.Nick.Value);
            // After one approval alice's entry for bob shows to, and bob's entry for alice shows
            // from.
            Assert.Equal(Subscription.To, Fetch(alice, null).Single(i => i.Jid == Bare("bob")).Subscription);
            Assert.Equal(Subscription.From, Fetch(bob, null).Single(i => i.Jid == Bare("alice")).Subscription);

            Login.Await<object>(done =>
            {
                bobPresence.OnAvailablePresence += (s, e) => done(e);
                // Bob's reverse request is approved by alice's handler, giving both on each side.
                bobPresence.Subscribe(Bare("alice"));
            });
            Assert.Equal(Subscription.Both, Fetch(alice, null).Single(i => i.Jid == Bare("bob")).Subscription);
            Assert.Equal(Subscription.Both, Fetch(bob, null).Single(i => i.Jid == Bare("alice")).Subscription);

            Presence away = Login.Await<Presence>(done =>
            {
                // Only an away presence ends the wait, since bob may receive other available
                // presences from alice first.
                bobPresence.OnAvailablePresence += (s, e) => { if (e.Presence.Show == Show.Away) done(e.Presence); };
                alice.SendPresence(Show.Away, "out");
            });
            Assert.Equal("out", away.Status);
            // A new session of alice gets bob's last presence at login.
            var again = login.Client("alice", "Secret1");
            Presence last = Login.Await<Presence>(done =>
            {
                new PresenceManager(again).OnAvailablePresence += (s, e) => done(e.Presence);
                again.Open();
            });
            Assert.Equal("bob", last.From.User);
            Presence gone = Login.Await<Presence>(done =>
            {
                alicePresence.OnUnavailablePresence += (s, e) => done(e.Presence);
                // Closing bob's session sends unavailable presence to alice, who is subscribed to
                // him.
                bob.Close();
            });
            Assert.Equal("bob", gone.From.User);
        }

        [Fact]
        public void ADeniedRequestRaisesOnUnsubscribedAtTheRequester()
        {
            var alice = login.Open(login.Client("alice", "Secret1"));
            var carol = login.Open(login.Client("carol", "Secret3"));
            var alicePresence = new PresenceManager(alice);
            var carolPresence = new PresenceManager(carol);
            // alice denies every subscription request she receives.
            alicePresence.OnSubscribe += (s, e) => alicePresence.DenySubscriptionRequest(e.Presence.From);

            Presence denied = Login.Await<Presence>(done =>
            {
                carolPresence.OnUnsubscribed += (s, e) => done(e.Presence);
                // The denial reaches carol as unsubscribed, sent from alice's bare JID.
                carolPresence.Subscribe(Bare("alice"));
            });
            Assert.Equal(Bare("alice"), denied.From);
            // carol keeps alice in her roster with subscription none, while alice's roster stays
            // empty because she never added carol.
            Assert.Equal(Subscription.None, Fetch(carol, null).Single().Subscription);
            Assert.Empty(Fetch(alice, null));
        }

        [Fact]
        public void RosterItemsSentToAContactArriveInOnRosterExchange()
        {
            var alice = login.Open(login.Client("alice", "Secret1"));
            var bob = login.Open(login.Client("bob", "Secret2"));
            var bobRoster = new RosterManager(bob);
            // The exchanged item carries a JID, a name and one group, and each of them is checked
            // on arrival.
            var item = new RosterExchangeItem { Jid = Bare("carol"), Name = "Carol" };
            item.AddGroup("Friends");

            RosterExchangeEventArgs e1 = Login.Await<RosterExchangeEventArgs>(done =>
            {
                bobRoster.OnRosterExchange += (s, e) => done(e);
                new RosterManager(alice).SendRosterItems(Bare("bob"), new[] { item }, "my friend");
            });
            // Exactly one item must arrive in the exchange; Single throws otherwise.
            RosterExchangeItem got = e1.Exchange.Elements<RosterExchangeItem>().Single();
            Assert.Equal(Bare("carol"), got.Jid);
            Assert.Equal("Carol", got.Name);
            Assert.Equal(new[] { "Friends" }, got.GetGroups());
        }
    }
}
