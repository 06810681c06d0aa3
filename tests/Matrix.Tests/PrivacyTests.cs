/*
 * Tests privacy lists through a PrivacyManager on alice's session "home" against a live server.
 * Every client opened through Open logs each message, IQ and presence it receives into arrived as
 * a "receiver sender kind" string. Reaches clears that log, sends one stanza, and uses round trips
 * by the sender and then the receiver as barriers before looking for the stanza in it. Ok and Call
 * wrap callback-style requests, and Activate stores a list named "list" and makes it the active
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Roster;
using Xunit;
using ErrorCondition = Matrix.Xmpp.Base.ErrorCondition;
using Privacy = Matrix.Xmpp.Privacy;
using Stanza = Matrix.Xmpp.Privacy.Stanza;

namespace Matrix.Tests
{
    public class PrivacyTests : IDisposable
    {
        private readonly Login login = new Login();
        private readonly XmppClient alice;
        private readonly PrivacyManager privacy;
        // "receiver sender kind" of each stanza that reached a client.
        private readonly List<string> arrived = new List<string>();

        public PrivacyTests()
        {
            alice = Open("alice", "Secret1", "home");
            privacy = new PrivacyManager(alice);
        }

        public void Dispose()
        {
            login.Dispose();
        }

        private XmppClient Open(string user, string password, string resource)
        {
            var client = login.Client(user, password);
            client.Resource = resource;
            // The handlers are attached before the client is opened, so stanzas received during
            // login are logged too.
            client.OnMessage += (s, e) => Arrived(client, e.Message.From, Stanza.Message);
            client.OnIq += (s, e) => Arrived(client, e.Iq.From, Stanza.Iq);
            client.OnPresence += (s, e) => Arrived(client, e.Presence.From, Stanza.IncomingPresence);
            return login.Open(client);
        }

        private void Arrived(XmppClient receiver, Jid from, Stanza kind)
        {
            // The client event handlers write arrived while the test reads it, so every access
            // takes its lock. Stanzas without a From are logged with an empty sender.
            lock (arrived)
                arrived.Add(receiver.Username + " " + (from == null ? null : from.User) + " " + kind);
        }

        private static Jid Bare(string user)
        {
            return new Jid(user + "@" + Login.Domain);
        }

        private static IqEventArgs Call(Action<EventHandler<IqEventArgs>> send)
        {
            return Login.Await<IqEventArgs>(done => send((s, e) => done(e)));
        }

        /// <summary>
        /// Asserts a result reply and returns its query as Privacy, or null when the query is of
        /// another type.
        /// </summary>
        private static Privacy.Privacy Ok(Action<EventHandler<IqEventArgs>> send)
        {
            IqEventArgs reply = Call(send);
            Assert.Equal(IqType.Result, reply.Iq.Type);
            return reply.Iq.Query as Privacy.Privacy;
        }

        private void Activate(params Privacy.Item[] rules)
        {
            // The rule order comes from each item's order value, not from the array position.
            Ok(cb => privacy.AddList("list", rules, cb));
            Ok(cb => privacy.SetActiveList("list", cb));
        }

        /// <summary>
        /// Whether a stanza of kind from sender reaches receiver's session "home": round trips of
        /// the sender and then of the receiver to the server come after it.
        /// </summary>
        private bool Reaches(XmppClient sender, XmppClient receiver, Stanza kind)
        {
            lock (arrived)
                arrived.Clear();
            // Addressed to the receiver's "home" resource. Every client that Reaches is given as
            // receiver was opened with that resource.
            var to = new Jid(receiver.Username + "@" + Login.Domain + "/home");
            var iq = new Iq { To = to, Type = IqType.Get };
            // The IQ gets an id and is built for every kind, but it is sent only when kind is Iq.
            // OutgoingPresence is never passed in, so any other kind sends a directed presence.
            iq.GenerateId();
            sender.Send(kind == Stanza.Message ? new Message { To = to, Body = "hi" } : kind == Stanza.Iq ? iq : (Xml.XmppXElement)new Presence { To = to });
            // New PrivacyManagers are used only for round trips on the sender's and then the
            // receiver's connection; their list results just have to be Result.
            Ok(cb => new PrivacyManager(sender).GetLists(cb));
            Ok(cb => new PrivacyManager(receiver).GetLists(cb));
            lock (arrived)
                return arrived.Contains(receiver.Username + " " + sender.Username + " " + kind);
        }

        [Fact]
        public void AListThatBlocksAJidStopsItsMessagesWhileItIsActive()
        {
            XmppClient bob = Open("bob", "Secret2", "home"), carol = Open("carol", "Secret3", "home");
            // Bob is denied by order 1 and everyone else allowed by order 2.
            Ok(cb => privacy.AddList("no-bob", new[] { PrivacyManager.BlockByJid(Bare("bob"), 1), PrivacyManager.AllowAll(2) }, cb));
            Assert.Equal(new[] { "no-bob" }, Ok(cb => privacy.GetLists(cb)).Elements<Privacy.List>().Select(l => l.Name));
            Privacy.Item[] items = Ok(cb => privacy.GetList("no-bob", cb)).Element<Privacy.List>().Elements<Privacy.Item>().ToArray();
            // The deny rule renders as type Jid with bob's bare Jid and order 1. AllowAll has type
            // None and an empty value, hence the double space.
            Assert.Equal("Jid bob@example.com Deny 1, None  Allow 2", string.Join(", ", items.Select(i => i.Type + " " + i.Val + " " + i.Action + " " + i.Order)));

            Ok(cb => privacy.SetActiveList("no-bob", cb));
            Assert.Equal("no-bob", Ok(cb => privacy.GetLists(cb)).Active.Name);
            Assert.False(Reaches(bob, alice, Stanza.Message));
            Assert.True(Reaches(carol, alice, Stanza.Message));
            // Declining the active list leaves no active list, so messages from bob get through
            // again.
            Ok(cb => privacy.DeclineActiveList("no-bob", cb));
            Assert.Null(Ok(cb => privacy.GetLists(cb)).Active);
            Assert.True(Reaches(bob, alice, Stanza.Message));
        }

        [Theory]
        [InlineData("group", "bob")]
        [InlineData("to", "bob")]
        [InlineData("none", "carol")]
        public void RulesByGroupAndSubscriptionBlockTheContactsTheyName(string rule, string blocked)
        {
            XmppClient bob = Open("bob", "Secret2", "home"), carol = Open("carol", "Secret3", "home");
            // Bob is in alice's group Friends with a 'to' subscription; carol is not in her roster.
            new RosterManager(alice).Add(Bare("bob"), "Bob", "Friends");
            var bobPresence = new PresenceManager(bob);
            // Bob approves alice's request as it arrives, which gives alice the 'to' subscription
            // the rules depend on.
            bobPresence.OnSubscribe += (s, e) => bobPresence.ApproveSubscriptionRequest(e.Presence.From);
            var alicePresence = new PresenceManager(alice);
            // Waiting for bob's available presence ensures the subscription is in place before the
            // list is activated.
            Login.Await<object>(done =>
            {
                alicePresence.OnAvailablePresence += (s, e) => done(e);
                alicePresence.Subscribe(Bare("bob"));
            });

            // The rule comes after AllowAll in the array but first by its order.
            Activate(PrivacyManager.AllowAll(2), rule == "group" ? PrivacyManager.BlockByGroup("Friends", 1)
                : PrivacyManager.BlockBySubscription((Subscription)Enum.Parse(typeof(Subscription), rule, true), 1));
            // Enum.Parse, ignoring case, turns "to" and "none" into Subscription values. Example:
            // "group" and "to" block bob, who is in Friends with a 'to' subscription; "none"
            // blocks carol, who is not in the roster.
            Assert.Equal(blocked != "bob", Reaches(bob, alice, Stanza.Message));
            Assert.Equal(blocked != "carol", Reaches(carol, alice, Stanza.Message));
        }

        [Theory]
        [InlineData(Stanza.Message)]
        [InlineData(Stanza.Iq)]
        [InlineData(Stanza.IncomingPresence)]
        [InlineData(Stanza.OutgoingPresence)]
        [InlineData(Stanza.Message | Stanza.IncomingPresence)]
        public void ARuleForSomeStanzaKindsBlocksThoseOnly(Stanza blocked)
        {
            XmppClient bob = Open("bob", "Secret2", "home");
            // This rule denies bob only for the stanza kinds in blocked.
            Activate(PrivacyManager.BlockByJid(Bare("bob"), blocked, 1));
            foreach (Stanza kind in new[] { Stanza.Message, Stanza.Iq, Stanza.IncomingPresence })
                Assert.Equal((blocked & kind) == 0, Reaches(bob, alice, kind));
            // The OutgoingPresence flag covers presence alice sends, so it decides whether her
            // presence reaches bob.
            Assert.Equal((blocked & Stanza.OutgoingPresence) == 0, Reaches(alice, bob, Stanza.IncomingPresence));
        }

        [Theory]
        [InlineData("bob@example.com/home", true)]
        [InlineData("bob@example.com/work", false)]
        [InlineData("example.com", true)]
        [InlineData("example.com/home", true)]
        [InlineData("example.com/work", false)]
        public void AJidRuleMatchesTheJidsItsValueCovers(string value, bool blocks)
        {
            XmppClient bob = Open("bob", "Secret2", "home");
            // Example: the bare domain blocks everyone on it, and domain/home matches bob's
            // session "home". Values naming the "work" resource match no session that sends here.
            Activate(PrivacyManager.BlockByJid(new Jid(value), 1));
            Assert.Equal(!blocks, Reaches(bob, alice, Stanza.Message));
        }

        [Fact]
        public void TheDefaultListAppliesWithoutAnActiveOneAndARemovedListIsGone()
        {
            XmppClient bob = Open("bob", "Secret2", "home");
            Ok(cb => privacy.AddList("no-bob", new[] { PrivacyManager.BlockByJid(Bare("bob"), 1) }, cb));
            Ok(cb => privacy.AddList("nobody", new[] { PrivacyManager.BlockAll(1) }, cb));
            Ok(cb => privacy.SetDefaultList("no-bob", cb));
            // Removing "nobody" leaves "no-bob" as the only list, and as the default.
            Ok(cb => privacy.RemoveList("nobody", cb));
            Privacy.Privacy lists = Ok(cb => privacy.GetLists(cb));
            Assert.Equal("no-bob", lists.Default.Name);
            Assert.Equal(new[] { "no-bob" }, lists.Elements<Privacy.List>().Select(l => l.Name));
            // This session has no active list, so the default list applies and bob is blocked.
            Assert.False(Reaches(bob, alice, Stanza.Message));

            // Asking for the removed list yields an item-not-found error.
            IqEventArgs missing = Call(cb => privacy.GetList("nobody", cb));
            Assert.Equal(IqType.Error, missing.Iq.Type);
            Assert.Equal(ErrorCondition.ItemNotFound, missing.Iq.Error.Condition);
        }

        [Theory]
        [InlineData("active", ErrorCondition.ItemNotFound)]
        [InlineData("default", ErrorCondition.ItemNotFound)]
        [InlineData("remove", ErrorCondition.ItemNotFound)]
        [InlineData("group", ErrorCondition.ItemNotFound)]
        [InlineData("order", ErrorCondition.BadRequest)]
        [InlineData("remove in use", ErrorCondition.Conflict)]
        [InlineData("default in use", ErrorCondition.Conflict)]
        public void WhatTheServerCannotDoEndsInAnErrorInTheCallback(string request, ErrorCondition condition)
        {
            // List "a" is the only one that exists; every request except the "in use" ones names
            // "b", which was never created.
            Ok(cb => privacy.AddList("a", new[] { PrivacyManager.AllowAll(1) }, cb));
            // Another session of alice applies list a: as her default list, or as its active list.
            if (request.EndsWith("in use"))
            {
                var work = new PrivacyManager(Open("alice", "Secret1", "work"));
                // "default in use" sets "a" as default from this session; "remove in use" sets it
                // from the second session "work".
                Ok(cb => (request == "default in use" ? privacy : work).SetDefaultList("a", cb));
            }
            IqEventArgs reply = Call(cb =>
            {
                // "group" names a roster group alice does not have, which gives item-not-found.
                // "order" gives two items the same order 1, which gives bad-request.
                if (request == "active")
                    privacy.SetActiveList("b", cb);
                else if (request == "default")
                    privacy.SetDefaultList("b", cb);
                else if (request == "remove")
                    privacy.RemoveList("b", cb);
                else if (request == "group")
                    privacy.AddList("b", new[] { PrivacyManager.BlockByGroup("Friends", 1) }, cb);
                else if (request == "order")
                    privacy.AddList("b", new[] { PrivacyManager.BlockAll(1), PrivacyManager.AllowAll(1) }, cb);
                else if (request == "remove in use")
                    privacy.RemoveList("a", cb);
                else
                    privacy.SetDefaultList("a", cb);
            });
            Assert.Equal(IqType.Error, reply.Iq.Type);
            Assert.Equal(condition, reply.Iq.Error.Condition);
        }
    }
}
