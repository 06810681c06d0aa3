/*
 * Exercises publish-subscribe against the service at the pubsub subdomain of Login.Domain, with
 * alice as the node owner and bob as the subscriber. Each of them works through a PubSubManager
 * over a session opened by the shared Login. Every request hands the manager a reply callback, and
 * Call blocks on Login.Await until that callback delivers the IQ reply, so each test reads as a
 * straight sequence of steps. Notifications that reach bob are queued in events, and NextEvent
 * takes them in arrival order. Each test therefore consumes exactly one event for every action
 * that should notify bob.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.PubSub;
using Matrix.Xmpp.XData;
using Xunit;
using Event = Matrix.Xmpp.PubSub.Event;
using Iq = Matrix.Xmpp.Client.Iq;
using Item = Matrix.Xmpp.PubSub.Item;
using Owner = Matrix.Xmpp.PubSub.Owner;

namespace Matrix.Tests
{
    public class PubSubTests : IDisposable
    {
        /// <summary>
        /// Bare service JID built from Login.Domain; every node request in these tests is addressed
        /// to it.
        /// </summary>
        private static readonly Jid Service = "pubsub." + Login.Domain;
        /// <summary>
        /// Bob's bare JID, used as the subscriber JID and as the target when alice changes
        /// affiliations.
        /// </summary>
        private static readonly Jid Bob = "bob@" + Login.Domain;
        private readonly Login login = new Login();
        private readonly PubSubManager alice, bob;
        /// <summary>
        /// Filled by bob's OnEvent handler as notifications arrive and drained by the test thread;
        /// a BlockingCollection lets NextEvent wait with a timeout instead of polling.
        /// </summary>
        private readonly BlockingCollection<Event.Event> events = new BlockingCollection<Event.Event>();

        public PubSubTests()
        {
            // Both sessions are opened here, and xUnit builds a new instance for each test, so
            // every test starts with fresh sessions and an empty queue.
            alice = new PubSubManager(login.Open(login.Client("alice", "Secret1")));
            bob = new PubSubManager(login.Open(login.Client("bob", "Secret2")));
            // Only the pubsub event child of each notification message is queued, not the whole
            // message.
            bob.OnEvent += (s, e) => events.Add(e.Message.Element<Event.Event>());
        }

        public void Dispose()
        {
            // Hands cleanup to the Login that opened both sessions.
            login.Dispose();
        }

        private static Iq Call(Action<EventHandler<IqEventArgs>> request)
        {
            // Gives request a handler that forwards the reply IQ to Login.Await's completion
            // callback, so Call returns the reply delivered to that handler whatever its type,
            // error included.
            return Login.Await<Iq>(done => request((s, e) => done(e.Iq)));
        }

        private static void Ok(Action<EventHandler<IqEventArgs>> request)
        {
            Iq reply = Call(request);
            // The reply's XML is the failure message, so a refused request shows its error
            // condition in the test output.
            Assert.True(reply.Type == IqType.Result, reply.ToString());
        }

        private Event.Event NextEvent()
        {
            Event.Event ev;
            // Waits up to Login.Wait for the next notification and fails with "no event" if none
            // arrives, rather than blocking forever.
            Assert.True(events.TryTake(out ev, Login.Wait), "no event");
            return ev;
        }

        private static Item Entry(string id, string text)
        {
            // Builds an item with the given id whose payload is a single entry element in the
            // urn:test namespace carrying text.
            var item = new Item { Id = id };
            item.Add(new XmppXElement("urn:test", "entry") { Value = text });
            return item;
        }

        [Fact]
        public void SubscriberIsToldOfItemsRetractPurgeAndDelete()
        {
            Ok(cb => alice.CreateNode(Service, "news", cb));
            // An instant node is created without a name, so its generated name is read back from
            // the create element of the reply; deleting it right away leaves only news for the
            // rest of the test.
            Iq instant = Call(cb => alice.CreateInstantNode(Service, cb));
            string instantNode = instant.Element<PubSub>().Create.Node;
            Assert.False(string.IsNullOrEmpty(instantNode));
            Ok(cb => alice.DeleteNode(Service, instantNode, cb));

            // Bob subscribes his own bare JID, and the reply must already report the subscribed
            // state.
            Iq subscribed = Call(cb => bob.Subscribe(Service, "news", Bob, cb));
            Assert.Equal(SubscriptionState.Subscribed, subscribed.Element<PubSub>().Subscription.SubscriptionState);

            // Two publishes produce two notifications, taken in publish order: the loop expects
            // one and then two, each on node news.
            Ok(cb => alice.PublishItem(Service, "news", Entry("one", "first"), cb));
            Ok(cb => alice.PublishItem(Service, "news", Entry("two", "second"), cb));
            foreach (string id in new[] { "one", "two" })
            {
                Event.Items items = NextEvent().Items;
                Assert.Equal("news", items.Node);
                Assert.Equal(id, items.Element<Event.Item>().Id);
            }

            // Retract, purge and delete each yield exactly one notification, read in this order,
            // so one extra or missing notification would shift every assertion after it.
            Ok(cb => alice.RetractItem(Service, "news", "one", cb));
            Assert.Equal("one", NextEvent().Items.Element<Event.Retract>().Id);
            Ok(cb => alice.PurgeNode(Service, "news", cb));
            Assert.Equal("news", NextEvent().Purge.Node);
            Ok(cb => alice.DeleteNode(Service, "news", cb));
            Assert.Equal("news", NextEvent().Delete.Node);
        }

        [Fact]
        public void OwnerConfiguresListsAndChangesAffiliationsAndUnsubscribedGetsNothing()
        {
            // Bob subscribes before anything else so that the configuration change below produces
            // a notification for him.
            Ok(cb => alice.CreateNode(Service, "conf", cb));
            Ok(cb => bob.Subscribe(Service, "conf", Bob, cb));

            // The owner asks for the configuration form; it must come back with type form, the
            // unfilled variant that the owner answers with a submit.
            Data form = Call(cb => alice.RequestNodeConfiguration(Service, "conf", cb)).Element<Owner.PubSub>().Configure.XData;
            Assert.Equal(FormType.Form, form.Type);
            // Only title and notify_config are submitted; notify_config set to true is what asks
            // the service to tell subscribers about the change awaited next.
            var submit = new Data(FormType.Submit);
            submit.AddField(new Field("title", "Weather"));
            submit.AddField(new Field("notify_config", new Value(true).Value));
            Ok(cb => alice.SubmitNodeConfiguration(Service, "conf", submit, cb));
            Assert.Equal("conf", NextEvent().Configuration.Node);
            // Reading the form again shows that the submitted title was stored.
            form = Call(cb => alice.RequestNodeConfiguration(Service, "conf", cb)).Element<Owner.PubSub>().Configure.XData;
            Assert.Equal("Weather", form.GetField("title").GetValue());

            // Bob must be the only subscriber of conf: Single throws if the list is empty or holds
            // more than one entry.
            Owner.Subscription subscription = Call(cb => alice.RequestSubscriptionsList(Service, "conf", cb))
                .Element<Owner.PubSub>().Subscriptions.GetSubscriptions().Single();
            Assert.Equal(Bob.ToString(), subscription.Jid.ToString());
            // The affiliations list also holds the owner, so bob's entry is picked by user name;
            // subscribing gave him the member affiliation.
            Owner.Affiliations affiliations = Call(cb => alice.RequestAffiliationsList(Service, "conf", cb)).Element<Owner.PubSub>().Affiliations;
            Assert.Equal(AffiliationType.Member, affiliations.GetAffiliations().Single(a => a.Jid.User == "bob").AffiliationType);

            // Bob may publish only once he is a publisher.
            Assert.Equal(IqType.Error, Call(cb => bob.PublishItem(Service, "conf", Entry("b1", "x"), cb)).Type);
            // Raising bob to publisher with a single-affiliation change is what turns his next
            // publish from an error into a result.
            Ok(cb => alice.ModifyAffiliationsList(Service, "conf", new Owner.Affiliation { Jid = Bob, AffiliationType = AffiliationType.Publisher }, cb));
            Ok(cb => bob.PublishItem(Service, "conf", Entry("b1", "x"), cb));
            // Bob is still subscribed at this point, so his own item also reaches him as a
            // notification.
            Assert.Equal("b1", NextEvent().Items.Element<Event.Item>().Id);

            // After unsubscribing, bob's list of all his subscriptions at the service is empty,
            // and alice's next publish must not reach him within half a second.
            Ok(cb => bob.Unsubscribe(Service, "conf", Bob, cb));
            Assert.Empty(Call(cb => bob.RequestAllSubscriptions(Service, cb)).Element<PubSub>().Subscriptions.GetSubscriptions());
            Ok(cb => alice.PublishItem(Service, "conf", Entry("a1", "y"), cb));
            Event.Event late;
            Assert.False(events.TryTake(out late, TimeSpan.FromMilliseconds(500)));
        }

        /// <summary>
        /// Each case sends one request that the service must refuse and checks the error condition
        /// in the reply; most target none, a node that is never created.
        /// </summary>
        [Theory]
        [InlineData("subscribe", ErrorCondition.ItemNotFound)]
        [InlineData("publish", ErrorCondition.ItemNotFound)]
        [InlineData("retract", ErrorCondition.ItemNotFound)]
        [InlineData("configure", ErrorCondition.ItemNotFound)]
        [InlineData("subscriptions", ErrorCondition.ItemNotFound)]
        [InlineData("purge", ErrorCondition.ItemNotFound)]
        [InlineData("create-taken", ErrorCondition.Conflict)]
        [InlineData("delete-not-owner", ErrorCondition.Forbidden)]
        [InlineData("retract-unknown-item", ErrorCondition.ItemNotFound)]
        public void RefusedRequestsGetAnErrorInTheirCallback(string request, ErrorCondition condition)
        {
            // taken exists and belongs to alice, so bob creating it conflicts, bob deleting it is
            // forbidden, and retracting item 1 from it finds no such item because nothing was ever
            // published to it.
            Ok(cb => alice.CreateNode(Service, "taken", cb));
            Iq reply = Call(cb =>
            {
                switch (request)
                {
                    case "subscribe": bob.Subscribe(Service, "none", Bob, cb); break;
                    case "publish": alice.PublishItem(Service, "none", Entry("1", "x"), cb); break;
                    case "retract": alice.RetractItem(Service, "none", "1", cb); break;
                    case "configure": alice.RequestNodeConfiguration(Service, "none", cb); break;
                    // This case uses RequestSubscriptions, the subscriber-side call, not the owner
                    // subscription list used in the other test.
                    case "subscriptions": alice.RequestSubscriptions(Service, "none", cb); break;
                    case "purge": alice.PurgeNode(Service, "none", cb); break;
                    case "create-taken": bob.CreateNode(Service, "taken", cb); break;
                    case "delete-not-owner": bob.DeleteNode(Service, "taken", cb); break;
                    case "retract-unknown-item": alice.RetractItem(Service, "taken", "1", cb); break;
                }
            });
            Assert.Equal(IqType.Error, reply.Type);
            // The condition comes from the error element of the reply, so both the IQ type and the
            // specific condition must match.
            Assert.Equal(condition, reply.Error.Condition);
        }
    }
}
