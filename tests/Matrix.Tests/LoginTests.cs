/*
 * Covers client login against the test server: each SASL mechanism forced through OnBeforeSasl,
 * the automatic choice, and wrong passwords and tokens. It also covers a token server that is down
 * or refuses, an empty domain and a closed port. Finally it checks two clients talking, XML
 * logging and close. Tests that expect failure call client.Open directly and wait on an event,
 * while successful logins go through login.Open. Each test instance owns one Login harness,
 * disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using Matrix.Xmpp.Sasl.Processor.Facebook;
using Xunit;

namespace Matrix.Tests
{
    public class LoginTests : IDisposable
    {
        private readonly Login login = new Login();

        public void Dispose()
        {
            login.Dispose();
        }

        [Theory]
        [InlineData(SaslMechanism.Plain)]
        [InlineData(SaslMechanism.DigestMd5)]
        [InlineData(SaslMechanism.ScramSha1)]
        [InlineData(SaslMechanism.Anonymous)]
        [InlineData(SaslMechanism.XOauth2)]
        [InlineData(SaslMechanism.XMessengerOauth2)]
        [InlineData(SaslMechanism.Facebook)]
        [InlineData(SaslMechanism.XFacebookPlatform)]
        public void LogsInBindsGetsTheRosterAndSendsPresence(SaslMechanism mechanism)
        {
            // The Digest-MD5 case uses an account whose password has non-ASCII characters, so the
            // digest is exercised on non-ASCII input.
            var client = mechanism == SaslMechanism.DigestMd5 ? login.Client("pia", "Gr\u00fc\u00dfe-42") : login.Client("alice", "Secret1");
            if (mechanism == SaslMechanism.Anonymous)
                client.AnonymousLogin = true;
            client.OnBeforeSasl += (s, e) =>
            {
                // Clearing Auto makes the client use the mechanism set here instead of picking
                // one. Token properties are set in every case, and one mechanism gets its own
                // properties type with an API key.
                e.Auto = false;
                e.SaslMechanism = mechanism;
                e.SaslProperties = mechanism == SaslMechanism.XFacebookPlatform
                    ? (SaslProperties)new FacebookProperties { ApiKey = "app", AccessToken = Login.Token }
                    : new OAuthProperties { AccessToken = Login.Token };
            };
            var steps = new List<string>();
            Jid bound = null;
            client.OnLogin += (s, e) => steps.Add("login");
            client.OnBind += (s, e) => { steps.Add("bind"); bound = e.Jid; };
            client.OnRosterStart += (s, e) => steps.Add("roster");
            client.OnBeforeSendPresence += (s, e) => steps.Add("presence");

            login.Open(client);
            // The pause gives steps raised after login.Open returns time to be recorded before the
            // order is checked.
            Thread.Sleep(200);

            Assert.Equal(new[] { "login", "bind", "roster", "presence" }, steps);
            Assert.Equal(Login.Domain, bound.Server);
            // An anonymous login gets its user name from the server, so it must differ from the
            // configured one.
            if (mechanism == SaslMechanism.Anonymous)
                Assert.NotEqual("alice", bound.User);
            else
                Assert.Equal(client.Username, bound.User);
        }

        [Fact]
        public void AutomaticLoginPicksScramAndAMixedCasePasswordWorks()
        {
            var client = login.Client("alice", "Secret1");
            SaslMechanism used = SaslMechanism.None;
            // With Auto left on, OnBeforeSasl reports the mechanism the client picked.
            client.OnBeforeSasl += (s, e) => used = e.SaslMechanism;
            login.Open(client);
            Assert.Equal(SaslMechanism.ScramSha1, used);
        }

        [Theory]
        [InlineData(SaslMechanism.Plain)]
        [InlineData(SaslMechanism.DigestMd5)]
        [InlineData(SaslMechanism.ScramSha1)]
        public void WrongPasswordEndsInAuthError(SaslMechanism mechanism)
        {
            var client = login.Client("alice", "wrong");
            client.OnBeforeSasl += (s, e) => { e.Auto = false; e.SaslMechanism = mechanism; };
            var failed = new ManualResetEvent(false);
            bool loggedIn = false;
            client.OnAuthError += (s, e) => failed.Set();
            client.OnLogin += (s, e) => loggedIn = true;
            client.Open();
            Assert.True(failed.WaitOne(Login.Wait));
            Assert.False(loggedIn);
        }

        [Fact]
        public void ScramServerSideAcceptsTheRightPasswordAndRejectsAWrongOne()
        {
            foreach (var password in new[] { "Secret1", "wrong" })
            {
                var client = new Matrix.Sasl.ScramHelper();
                var server = new Matrix.Sasl.ScramHelper();
                // Both ends run in-process: the server side is given the stored password and the
                // client side the one being tried. A null final server message is what marks the
                // rejection.
                string serverFirst = server.GenerateFirstServerMessage(client.GenerateFirstClientMessage("alice"), "Secret1");
                string verdict = server.GenerateFinalServerMessage(client.GenerateFinalClientMessage(serverFirst, password));
                Assert.Equal(password == "Secret1", verdict != null);
            }
        }

        [Fact]
        public void BearerTokenLogsInWithoutAUserName()
        {
            // With no user name or password, the server must take the user from the token, and the
            // bound user must be alice.
            var client = login.Client(null, null);
            client.OnBeforeSasl += (s, e) => { e.Auto = false; e.SaslMechanism = SaslMechanism.XOauth2; e.SaslProperties = new OAuthProperties { AccessToken = Login.Token }; };
            Jid bound = null;
            client.OnBind += (s, e) => bound = e.Jid;
            login.Open(client);
            Assert.Equal("alice", bound.User);
        }

        [Fact]
        public void WrongTokenEndsInAuthError()
        {
            var client = login.Client("alice", null);
            client.OnBeforeSasl += (s, e) => { e.Auto = false; e.SaslMechanism = SaslMechanism.XOauth2; e.SaslProperties = new OAuthProperties { AccessToken = "other" }; };
            var failed = new ManualResetEvent(false);
            client.OnAuthError += (s, e) => failed.Set();
            client.Open();
            Assert.True(failed.WaitOne(Login.Wait));
        }

        /// <summary>Sends the token request of X-WINDOWS-LIVE to a token server on loopback.</summary>
        private sealed class TokenServerAddress : System.Net.IWebRequestCreate
        {
            /// <summary>
            /// Target is static because RegisterPrefix holds a single instance; listen sets it to
            /// the loopback listener's URL before each login.
            /// </summary>
            public static string Target;
            /// <summary>
            /// Every URI under the registered prefix becomes a plain HTTP request to Target.
            /// </summary>
            public System.Net.WebRequest Create(Uri uri) { return System.Net.WebRequest.CreateHttp(Target); }
        }

        [Fact]
        public void TokenLoginEndsWhenTheTokenServerIsDownOrRefusesAndSendsThePasswordAsXmlText()
        {
            // RegisterPrefix applies to the whole process, so later token requests anywhere in the
            // process go to Target too.
            System.Net.WebRequest.RegisterPrefix("https://talk.live.com/Generate.aspx", new TokenServerAddress());
            Func<XmppClient> start = () =>
            {
                // The password holds XML special characters, which must reach the token server
                // escaped inside the request body.
                var client = login.Client("alice", "a&<b");
                client.OnBeforeSasl += (s, e) => { e.Auto = false; e.SaslMechanism = SaslMechanism.XWindowsLive; };
                return client;
            };
            Func<System.Net.Sockets.TcpListener> listen = () =>
            {
                var tokenServer = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                tokenServer.Start();
                TokenServerAddress.Target = "http://127.0.0.1:" + ((System.Net.IPEndPoint)tokenServer.LocalEndpoint).Port + "/";
                return tokenServer;
            };
            // The first listener is stopped at once, so the token request finds nothing on that
            // port, and the client must close.
            listen().Stop();
            var down = start();
            var closed = new ManualResetEvent(false);
            down.OnClose += (s, e) => closed.Set();
            down.Open();
            Assert.True(closed.WaitOne(Login.Wait));

            var listener = listen();
            string body = null;
            listener.AcceptTcpClientAsync().ContinueWith(t =>
            {
                using (var tcp = t.Result)
                {
                    var reader = new System.IO.StreamReader(tcp.GetStream());
                    int length = 0;
                    for (string line; (line = reader.ReadLine()) != "";)
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(line.Substring(15));
                    var chars = new char[length];
                    for (int read = 0; read < length;)
                        read += reader.Read(chars, read, length - read);
                    body = new string(chars);
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    tcp.GetStream().Write(reply, 0, reply.Length);
                }
            });
            var refused = start();
            var failed = new ManualResetEvent(false);
            refused.OnAuthError += (s, e) => failed.Set();
            refused.Open();
            Assert.True(failed.WaitOne(Login.Wait));
            listener.Stop();
            // The body was read before the refusal went out.
            Assert.Contains("a&<b", System.Xml.Linq.XElement.Parse("<body>" + body + "</body>").Value);
        }

        [Fact]
        public void EmptyDomainEndsInErrorWithoutConnecting()
        {
            var client = login.Client("alice", "Secret1");
            // An empty domain must surface as PropertyNotSetException through OnError, and the
            // sleep gives any stray connection time to produce a stream header.
            client.XmppDomain = "";
            Exception error = null;
            bool connected = false;
            client.OnError += (s, e) => error = e.Exception;
            client.OnStreamHeader += (s, e) => connected = true;
            client.Open();
            Thread.Sleep(500);
            Assert.IsType<PropertyNotSetException>(error);
            Assert.False(connected);
        }

        [Fact]
        public void ConnectToAClosedPortEndsInError()
        {
            var client = login.Client("alice", "Secret1");
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // A listener on port 0 gets a free port, and stopping it right away leaves that port
            // closed for the connect.
            listener.Start();
            client.Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            client.Hostname = "localhost";
            var failed = new ManualResetEvent(false);
            client.OnError += (s, e) => failed.Set();
            client.Open();
            Assert.True(failed.WaitOne(Login.Wait));
        }

        [Fact]
        public void TwoClientsExchangeMessagesPresenceAndIq()
        {
            var alice = login.Open(login.Client("alice", "Secret1"));
            var bob = login.Client("bob", "Secret2");
            Jid bobFull = null;
            bob.OnBind += (s, e) => bobFull = e.Jid;
            login.Open(bob);

            var message = Login.Await<Message>(done =>
            {
                bob.OnMessage += (s, e) => done(e.Message);
                // alice writes to bob's bare JID, and the message must still arrive at his bound
                // resource.
                alice.Send(new Message { To = "bob@example.com", Type = MessageType.Chat, Body = "hello bob" });
            });
            Assert.Equal("hello bob", message.Body);
            Assert.Equal("alice", message.From.User);

            var presence = Login.Await<Presence>(done =>
            {
                alice.OnPresence += (s, e) => done(e.Presence);
                bob.Send(new Presence { To = "alice@example.com", Show = Show.Away });
            });
            Assert.Equal(Show.Away, presence.Show);
            Assert.Equal("bob", presence.From.User);

            // bob answers only get requests, with an empty result echoing the id, which alice's
            // IqFilter matches to her request.
            bob.OnIq += (s, e) =>
            {
                if (e.Iq.Type == IqType.Get)
                    bob.Send(new Iq { To = e.Iq.From, Id = e.Iq.Id, Type = IqType.Result });
            };
            var reply = Login.Await<Iq>(done =>
            {
                var iq = new Iq { To = bobFull, Type = IqType.Get };
                iq.GenerateId();
                iq.Add(new Matrix.Xmpp.Ping.Ping());
                alice.IqFilter.SendIq(iq, (s, e) => done(e.Iq));
            });
            Assert.Equal(IqType.Result, reply.Type);

            var error = Login.Await<Iq>(done =>
            {
                // A resource nobody is bound to must yield an error iq rather than silence.
                var iq = new Iq { To = "carol@example.com/none", Type = IqType.Get };
                iq.GenerateId();
                alice.IqFilter.SendIq(iq, (s, e) => done(e.Iq));
            });
            Assert.Equal(IqType.Error, error.Type);
        }

        [Fact]
        public void TheXmlSentAndReceivedIsReported()
        {
            var client = login.Client("alice", "Secret1");
            var sent = new System.Text.StringBuilder();
            var received = new System.Text.StringBuilder();
            // Each builder is locked on both append and read, since the client's events and the
            // test thread use it.
            client.OnSendXml += (s, e) => { lock (sent) sent.Append(e.Text); };
            client.OnReceiveXml += (s, e) => { lock (received) received.Append(e.Text); };
            login.Open(client);
            // The expected names come from Stream and Bind instances rather than being written
            // out.
            lock (sent) Assert.Contains(new Stream().Name.LocalName, sent.ToString());
            lock (received) Assert.Contains(new Matrix.Xmpp.Bind.Bind().Name.LocalName, received.ToString());
        }

        [Fact]
        public void CloseEndsWithOnClose()
        {
            var client = login.Open(login.Client("alice", "Secret1"));
            var closed = new ManualResetEvent(false);
            client.OnClose += (s, e) => closed.Set();
            client.Close();
            Assert.True(closed.WaitOne(Login.Wait));
        }
    }
}
