/*
 * Drives an XmppClient over BOSH against the test server's HTTP endpoint, which each test instance
 * starts and the Login helper disposes afterwards. The tests cover a full login with messages
 * crossing to a TCP client, a prebind whose session is then taken over by a hand-built POST, a
 * login after a prebind, a reopen from OnClose, and an unreachable URI. Each asynchronous step
 * goes through Login.Await: the lambda hooks an event and starts the action, and the value handed
 * to done comes back as the result.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Matrix.Net;
using Matrix.Xmpp.Client;
using Xunit;
using Body = Matrix.Xmpp.Bosh.Body;

namespace Matrix.Tests
{
    public class BoshTests : IDisposable
    {
        private readonly Login login = new Login();
        private readonly Uri uri;

        public BoshTests()
        {
            // The value StartBosh returns is used as the port, and the client posts to the root
            // path of the loopback address.
            uri = new Uri("http://127.0.0.1:" + login.Server.StartBosh(0) + "/");
        }

        public void Dispose()
        {
            login.Dispose();
        }

        private XmppClient BoshClient(string user, string password)
        {
            XmppClient client = login.Client(user, password);
            client.Transport = Transport.Bosh;
            client.Uri = uri;
            return client;
        }

        [Fact]
        public void LogsInOverBoshExchangesMessagesWithATcpClientAndCloses()
        {
            XmppClient alice = BoshClient("alice", "Secret1");
            // The handlers count BOSH sessions, web requests and bodies sent and received, so the
            // test can check how the exchange used HTTP.
            int sessions = 0, requests = 0, sent = 0, received = 0;
            alice.OnCreateBoshSession += (s, e) => sessions++;
            alice.OnCreateWebRequest += (s, e) => requests++;
            alice.OnSendBody += (s, e) => sent++;
            alice.OnReceiveBody += (s, e) => received++;
            login.Open(alice);
            XmppClient bob = login.Open(login.Client("bob", "Secret2"));

            Message atBob = Login.Await<Message>(done =>
            {
                bob.OnMessage += (s, e) => done(e.Message);
                alice.Send(new Message { To = new Jid("bob@" + Login.Domain), Body = "over http" });
            });
            Assert.Equal("over http", atBob.Body);
            Assert.Equal("alice", atBob.From.User);

            Message atAlice = Login.Await<Message>(done =>
            {
                alice.OnMessage += (s, e) => done(e.Message);
                // Replies to the full Jid the message came from, so it must reach alice's BOSH
                // session itself.
                bob.Send(new Message { To = atBob.From, Body = "over tcp" });
            });
            Assert.Equal("over tcp", atAlice.Body);
            Assert.Equal(1, sessions);
            // One BOSH session carried the whole login and both messages, more than five bodies
            // went each way, and no body was sent without a web request.
            Assert.True(requests >= sent && sent > 5 && received > 5);

            Login.Await<object>(done =>
            {
                alice.OnClose += (s, e) => done(e);
                alice.Close();
            });
        }

        [Fact]
        public void PrebindGivesSidRidAndJid()
        {
            XmppClient client = BoshClient("alice", "Secret1");
            PrebindEventArgs args = Login.Await<PrebindEventArgs>(done =>
            {
                client.OnPrebind += (s, e) => done(e);
                client.Prebind();
            });
            Assert.False(string.IsNullOrEmpty(args.Sid));
            Assert.True(args.Rid > 0);
            Assert.Equal("alice", args.Jid.User);

            // A page takes the session over with the next rid: a message to itself comes back.
            var page = new Body { Sid = args.Sid, Rid = args.Rid + 1 };
            page.Add(new Message { To = args.Jid, Body = "taken over" });
            // A plain HTTP POST made outside the client shows that the prebound sid and rid can be
            // used by another party.
            var request = WebRequest.Create(uri);
            request.Method = "POST";
            request.Timeout = (int)Login.Wait.TotalMilliseconds;
            byte[] data = Encoding.UTF8.GetBytes(page.ToString(false));
            using (System.IO.Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
                Assert.Contains("taken over", reader.ReadToEnd());
        }

        [Fact]
        public void ALoginAfterAPrebindOnTheSameClientGoesOnAfterBind()
        {
            XmppClient client = BoshClient("alice", "Secret1");
            Login.Await<PrebindEventArgs>(done =>
            {
                client.OnPrebind += (s, e) => done(e);
                client.Prebind();
            });
            // OnPrebind fires before the client reverts its session.
            SpinWait.SpinUntil(() => !client.StreamActive, Login.Wait);
            Thread.Sleep(200);
            login.Open(client);
        }

        [Fact]
        public void AnOpenFromOnCloseEndsTheEarlierSendLoop()
        {
            XmppClient client = BoshClient("alice", "Secret1");
            login.Open(client);
            // The private send-loop thread of BoshSocket is read by reflection so that the loop
            // from the first open can be told apart from the one the reopen starts.
            var loop = typeof(BoshSocket).GetField("thSending", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var first = (Thread)loop.GetValue(client.transportSocket);
            var again = new ManualResetEvent(false);
            client.OnRosterEnd += (s, e) => again.Set();
            EventHandler<EventArgs> reopen = null;
            // The handler unhooks itself before opening again, so only the first close triggers a
            // reopen.
            reopen = (s, e) => { client.OnClose -= reopen; client.Open(); };
            client.OnClose += reopen;
            client.Close();
            // OnRosterEnd marks the end of the second login; the transport socket must then hold a
            // new loop thread, and the first one must exit within two seconds.
            Assert.True(again.WaitOne(Login.Wait));
            Assert.NotSame(first, loop.GetValue(client.transportSocket));
            Assert.True(first.Join(TimeSpan.FromSeconds(2)));
        }

        [Fact]
        public void UnreachableUriEndsInAnError()
        {
            XmppClient client = BoshClient("alice", "Secret1");
            // The port came from FreePort, so nothing listens there and the connection attempt
            // must end in OnError.
            client.Uri = new Uri("http://127.0.0.1:" + FreePort() + "/");
            Exception error = Login.Await<Exception>(done =>
            {
                client.OnError += (s, e) => done(e.Exception);
                client.Open();
            });
            Assert.NotNull(error);
        }

        internal static int FreePort()
        {
            // Port 0 lets the system choose an unused port. The listener is stopped at once,
            // leaving that port with nothing listening on it.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
