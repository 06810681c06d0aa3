/*
 * Exercises service discovery, entity capabilities, ping, and the message, presence and XPath
 * filters between clients on the test server. Client records each client's bound JID in jids
 * through OnBind, so jids[x] is only valid once x is open. Described gives a client a DiscoManager
 * with a fixed identity and features; given a contact, it redirects every outgoing presence to
 * that contact so the caps reach it. Several tests end with a synchronous ping, relying on
 * in-order delivery between two clients to know that the earlier traffic has been handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Matrix.IO.Cache;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Capabilities;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Disco;
using Xunit;
using Iq = Matrix.Xmpp.Client.Iq;
using Message = Matrix.Xmpp.Client.Message;
using Presence = Matrix.Xmpp.Client.Presence;

namespace Matrix.Tests
{
    public class DiscoTests : IDisposable
    {
        /// <summary>
        /// The features are asserted as an ordered sequence, so answers must keep this order.
        /// </summary>
        private static readonly string[] Features = { "urn:test:a", "urn:test:b" };
        private static readonly Dictionary<string, string> Passwords = new Dictionary<string, string> { { "alice", "Secret1" }, { "bob", "Secret2" }, { "carol", "Secret3" } };
        private readonly Login login = new Login();
        private readonly Dictionary<XmppClient, Jid> jids = new Dictionary<XmppClient, Jid>();

        public void Dispose()
        {
            login.Dispose();
        }

        private XmppClient Client(string user)
        {
            XmppClient client = login.Client(user, Passwords[user]);
            // The stored JID is the full one from OnBind, and the tests address clients through
            // this map.
            client.OnBind += (s, e) => jids[client] = e.Jid;
            return client;
        }

        private XmppClient Open(string user)
        {
            return login.Open(Client(user));
        }

        /// <summary>A client whose DiscoManager knows the test identity and features; its
        /// presences go to the given contact, with caps.</summary>
        private DiscoManager Described(XmppClient client, XmppClient contact)
        {
            // The node is unique per user, so two described clients publish different caps nodes.
            var disco = new DiscoManager(client) { AutoReplyToDiscoInfo = true, AutoSendCaps = true, Node = "urn:test:" + client.Username };
            disco.AddIdentity(new Identity("pc", "Test", "client"));
            foreach (string feature in Features)
                disco.AddFeature(feature);
            if (contact != null)
                client.OnBeforeSendPresence += (s, e) => e.Presence.To = jids[contact];
            return disco;
        }

        private static Iq Get(Jid to, XmppXElement query)
        {
            var iq = new Iq { Type = IqType.Get, To = to, Query = query };
            iq.GenerateId();
            return iq;
        }

        private static void Until(Func<bool> condition)
        {
            // SpinUntil polls the condition until it holds or Login.Wait runs out, and a timeout
            // fails the assertion.
            Assert.True(SpinWait.SpinUntil(condition, Login.Wait));
        }

        [Theory]
        [InlineData(null, IqType.Result)]
        [InlineData("own", IqType.Result)]
        [InlineData("urn:test:bob#other", IqType.Error)]
        public void DiscoversAnotherClientsIdentityAndFeatures(string node, IqType expected)
        {
            // bob is described before he is opened, so his DiscoManager is in place when the first
            // disco query arrives.
            XmppClient alice = Open("alice"), bob = Client("bob");
            DiscoManager bobDisco = Described(bob, null);
            login.Open(bob);
            // "own" stands for bob's real caps node, built as node#hash from his own manager. A
            // node with any other suffix must be answered with item-not-found.
            if (node == "own")
                node = bobDisco.Node + "#" + bobDisco.GetCapsHash();

            IqEventArgs reply = Login.Await<IqEventArgs>(done => new DiscoManager(alice).DiscoverInformation(jids[bob], node, (s, e) => done(e)));

            Assert.Equal(expected, reply.Iq.Type);
            var info = (Info)reply.Iq.Query;
            // The answer echoes the requested node, in the error case and when the node was null.
            Assert.Equal(node, info.Node);
            if (expected == IqType.Error)
                Assert.Equal(ErrorCondition.ItemNotFound, reply.Iq.Error.Condition);
            else
            {
                // The identity key is category/type/lang/name, so an identity without a language
                // leaves the empty slot between the slashes.
                Assert.Equal(new[] { "client/pc//Test" }, info.GetIdentities().Select(i => i.Key));
                Assert.Equal(Features, info.GetFeatures().Select(f => f.Var));
            }
        }

        [Theory]
        [InlineData(null, IqType.Result)]
        [InlineData("urn:test:none", IqType.Error)]
        public void TheServerDescribesItself(string node, IqType expected)
        {
            var disco = new DiscoManager(Open("alice"));
            // The bare domain addresses the server itself. An unknown node must fail both the info
            // and the items query.
            var server = new Jid(Login.Domain);

            Iq info = Login.Await<IqEventArgs>(done => disco.DiscoverInformation(server, node, (s, e) => done(e))).Iq;
            Iq items = Login.Await<IqEventArgs>(done => disco.DiscoverItems(server, node, (s, e) => done(e))).Iq;

            Assert.Equal(expected, info.Type);
            Assert.Equal(expected, items.Type);
            if (expected == IqType.Result)
            {
                Assert.Contains("server/im//", ((Info)info.Query).GetIdentities().Select(i => i.Key));
                // The expected namespace is taken from a fresh Info element's name rather than
                // written out.
                Assert.Contains(new Info().Name.NamespaceName, ((Info)info.Query).GetFeatures().Select(f => f.Var));
                Assert.Equal(Login.Domain, items.From.ToString());
            }
            else
                Assert.Equal(ErrorCondition.ItemNotFound, info.Error.Condition);
        }

        [Fact]
        public void CapsAreVerifiedCachedAndTheCacheServesTheSameCaps()
        {
            // A unique temp file backs the caps cache and is deleted in finally, even when an
            // assertion fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                XmppClient alice = Client("alice");
                var aliceDisco = new DiscoManager(alice) { AutoDiscover = true, CapsStorage = new FileStorage<Info> { FileName = file } };
                login.Open(alice);
                var carolPresence = new ManualResetEvent(false);
                alice.OnPresence += (s, e) => { if (e.Presence.From.User == "carol") carolPresence.Set(); };

                XmppClient bob = Client("bob"), carol = Client("carol");
                // bob's hash is taken before he is opened. alice learns it from his presence and
                // must store the verified info under that hash.
                string ver = Described(bob, alice).GetCapsHash();
                login.Open(bob);
                // Under the lock that the manager holds while it adds to the storage.
                Until(() => { lock (aliceDisco.CapsStorage) return aliceDisco.CapsStorage.Contains(ver); });

                int asked = 0;
                // carol has the same identity and features as bob, and the node is not part of the
                // hash, so her hash equals his. alice must serve her from the cache and never
                // query her, which the counter would catch.
                Described(carol, alice).OnDiscoInfoRequest += (s, e) => Interlocked.Increment(ref asked);
                login.Open(carol);
                Assert.True(carolPresence.WaitOne(Login.Wait));
                // A query sent on carol's presence would reach carol before this ping does.
                Assert.NotNull(alice.IqFilter.SendIqSynchronous(Get(jids[carol], new Xmpp.Ping.Ping())));

                // One cache entry covers both contacts. A new storage reading the same file must
                // return bob's features, which shows the entry reached the disk.
                Assert.Equal(0, asked);
                Assert.Equal(1, aliceDisco.CapsStorage.Count);
                Assert.Equal(Features, new FileStorage<Info> { FileName = file }[ver].GetFeatures().Select(f => f.Var));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("sha-1")]
        [InlineData("md2")]
        public void InfoThatDoesNotMatchTheCapsOrCannotBeCheckedIsNotCached(string hash)
        {
            XmppClient alice = Client("alice");
            var aliceDisco = new DiscoManager(alice) { AutoDiscover = true };
            login.Open(alice);
            XmppClient bob = Client("bob");
            DiscoManager bobDisco = Described(bob, alice);
            string ver = bobDisco.GetCapsHash();
            // Rewriting the advertised hash name on each presence sets up two cases. sha-1 keeps a
            // checkable hash that the partial answer will not match, and md2 names an algorithm
            // the check is not expected to handle.
            bob.OnBeforeSendPresence += (s, e) => e.Presence.Caps.Hash = hash;
            // bob leaves a feature out of his answer.
            bobDisco.AutoReplyToDiscoInfo = false;
            var answered = new ManualResetEvent(false);
            bobDisco.OnDiscoInfoRequest += (s, e) =>
            {
                // The manual answer carries only the first feature, so a hash recomputed from it
                // cannot equal ver.
                var result = new DiscoInfoIq { Type = IqType.Result, To = e.Iq.From, Id = e.Iq.Id, Info = { Node = e.Info.Node } };
                result.Info.AddFeature(new Feature(Features[0]));
                bob.Send(result);
                answered.Set();
            };
            login.Open(bob);

            Assert.True(answered.WaitOne(Login.Wait));
            // The ping reply comes back only after alice has handled bob's answer, so the cache
            // check that follows sees the final state.
            Assert.NotNull(alice.IqFilter.SendIqSynchronous(Get(jids[bob], new Xmpp.Ping.Ping())));
            Assert.False(aliceDisco.CapsStorage.Contains(ver));
        }

        private static Xmpp.XData.Field Field(string var, params string[] values)
        {
            var field = new Xmpp.XData.Field { Var = var };
            // Each value becomes its own value child, in the order given.
            field.Add(values.Select(value => new Xmpp.XData.Value(value)));
            return field;
        }

        private static Xmpp.XData.Data Form(params Xmpp.XData.Field[] fields)
        {
            var form = new Xmpp.XData.Data();
            form.Add(fields);
            return form;
        }

        [Fact]
        public void CapsHashIsTheHashOfTheVerificationStringOrderedByteWise()
        {
            var info = new Info();
            info.AddIdentity(new Identity("pc", "Test", "client"));
            info.AddFeature(new Feature("urn:test:b"));
            info.AddFeature(new Feature("urn:test:B-2"));
            // Three forms: one without FORM_TYPE; one whose fields and values are out of order,
            // with two field names that differ only in case; and a second form type that sorts
            // first.
            info.Add(Form(Field("loose", "x")),
                Form(Field("FORM_TYPE", "urn:test:z"), Field("os", "b", "a", "C"), Field("lang", "en"), Field("Os", "x")),
                Form(Field("FORM_TYPE", "urn:test:a"), Field("ip", "v6")));

            // A form without FORM_TYPE is left out; each form type is followed by its own fields.
            string verification = "client/pc//Test<urn:test:B-2<urn:test:b<urn:test:a<ip<v6<urn:test:z<Os<x<lang<en<os<C<a<b<";
            // Byte-wise order puts upper-case before lower-case, which is why B-2 precedes b, Os
            // precedes lang and os, and C precedes a in the expected string.
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                Assert.Equal(Convert.ToBase64String(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(verification))), Caps.BuildHash(info));
        }

        [Fact]
        public void CapsWithoutAVersionAreLeftAlone()
        {
            XmppClient alice = Client("alice");
            // The manager is not kept in a variable; creating it with AutoDiscover set is what
            // makes alice react to incoming caps.
            new DiscoManager(alice) { AutoDiscover = true };
            login.Open(alice);
            Exception error = null;
            alice.OnError += (s, e) => error = e.Exception;
            XmppClient bob = Open("bob");

            // The caps carry a node and a hash name but no version, and alice must neither raise
            // OnError nor stop answering.
            bob.Send(new Presence { To = jids[alice], Caps = new Caps { Node = "urn:test:bob", Hash = "sha-1" } });

            // bob's ping to alice returns only after alice has handled the presence sent before
            // it.
            Assert.NotNull(bob.IqFilter.SendIqSynchronous(Get(jids[alice], new Xmpp.Ping.Ping())));
            Assert.Null(error);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PingIsAnsweredAndASilentPeerTimesOut(bool autoReply)
        {
            XmppClient alice = Open("alice"), bob = Client("bob");
            bob.AutoReplyToPing = autoReply;
            login.Open(bob);

            Stopwatch watch = Stopwatch.StartNew();
            // With a 1000 ms timeout, a silent bob makes the call return null; the 900 ms floor
            // checks that it really waited instead of giving up early.
            Iq reply = alice.IqFilter.SendIqSynchronous(Get(jids[bob], new Xmpp.Ping.Ping()), 1000);

            if (autoReply)
            {
                Assert.Equal(IqType.Result, reply.Type);
                Assert.Equal(jids[bob].ToString(), reply.From.ToString());
            }
            else
            {
                Assert.Null(reply);
                Assert.True(watch.ElapsedMilliseconds >= 900);
            }
        }

        [Fact]
        public void AnUnlicensedClientAnswersALicenceQueryWithAnError()
        {
            XmppClient alice = Open("alice"), bob = Open("bob");

            Iq reply = alice.IqFilter.SendIqSynchronous(Get(jids[bob], new LicenseElement()));

            Assert.Equal(IqType.Error, reply.Type);
        }

        [Fact]
        public void MessageAndPresenceFiltersGetOnlyTheStanzasOfTheirJid()
        {
            XmppClient alice = Open("alice"), bob = Open("bob"), carol = Open("carol");
            var bodies = new List<string>();
            var presences = new List<string>();
            int seen = 0;
            // The message filter compares bare JIDs, so both of bob's messages match whatever his
            // resource. The presence filter needs carol's exact full JID.
            alice.MessageFilter.Add(new Jid(jids[bob].Bare), new BareJidComparer(), (s, e) => bodies.Add(e.Message.Body));
            alice.PresenceFilter.Add(jids[carol], new FullJidComparer(), (s, e) => presences.Add(e.Presence.From.ToString()));
            alice.OnMessage += (s, e) => Interlocked.Increment(ref seen);
            alice.OnPresence += (s, e) => Interlocked.Increment(ref seen);

            foreach (XmppClient sender in new[] { bob, carol, bob })
                sender.Send(new Message { To = jids[alice], Body = sender.Username });
            bob.Send(new Presence { To = jids[alice] });
            carol.Send(new Presence { To = jids[alice] });
            // Three messages and two presences make five OnMessage and OnPresence calls, so
            // waiting for five means every filter has had its chance.
            Until(() => seen == 5);

            Assert.Equal(new[] { "bob", "bob" }, bodies);
            Assert.Equal(new[] { jids[carol].ToString() }, presences);
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void XPathFilterGetsTheStanzasItsExpressionSelects(bool once, int expected)
        {
            XmppClient alice = Open("alice"), bob = Open("bob");
            var hits = new List<XPathEventArgs>();
            int seen = 0;
            // The expression selects any element whose text is match. With once set, only the
            // first match is reported, and the state object comes back on each hit.
            alice.XPathFilter.Add("//*[text()='match']", (s, e) => hits.Add(e), "state", once);
            alice.OnMessage += (s, e) => Interlocked.Increment(ref seen);

            foreach (string body in new[] { "match", "other", "match" })
                bob.Send(new Message { To = jids[alice], Body = body });
            Until(() => seen == 3);

            Assert.Equal(expected, hits.Count);
            // Result is the selected node, whose Value is the matching text.
            Assert.All(hits, hit => Assert.Equal("match", hit.Result.Value));
            Assert.All(hits, hit => Assert.Equal("state", hit.State));
        }

        [Fact]
        public void AnXPathHandlerThatThrowsLeavesTheFilterWorking()
        {
            XmppClient alice = Open("alice"), bob = Open("bob");
            int hits = 0, seen = 0;
            alice.XPathFilter.Add("//*[text()='match']", (s, e) =>
            {
                // Only the first call throws, so a second hit proves the filter keeps running
                // handlers after one fails.
                if (Interlocked.Increment(ref hits) == 1)
                    throw new InvalidOperationException("handler fails");
            });
            alice.OnMessage += (s, e) => Interlocked.Increment(ref seen);

            foreach (string body in new[] { "match", "match" })
                bob.Send(new Message { To = jids[alice], Body = body });
            // Requiring seen > 0 as well shows that ordinary message events still fire despite the
            // thrown exception.
            Until(() => hits == 2 && seen > 0);
        }
    }
}
