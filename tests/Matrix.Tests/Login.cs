using System;
using System.Collections.Generic;
using System.Threading;
using Matrix.Stubs;
using Matrix.Xmpp.Client;

namespace Matrix.Tests
{
    /// <summary>
    /// Starts the stand-in server on a free loopback port and builds clients for it.
    /// </summary>
    public sealed class Login : IDisposable
    {
        public const string Domain = "example.com";
        public const string Token = "token-123";
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        public readonly XmppServer Server;
        private readonly List<XmppClient> clients = new List<XmppClient>();

        static Login()
        {
            // Many clients and servers share this process; Mono's pool grows slowly under blocked
            // workers, so it starts with enough threads for them.
            ThreadPool.SetMinThreads(64, 64);
        }

        public Login()
        {
            LicenseNotice.Pass();
            Server = new XmppServer(Domain, new Dictionary<string, string> { { "alice", "Secret1" }, { "bob", "Secret2" }, { "carol", "Secret3" }, { "pia", "Gr\u00fc\u00dfe-42" } }, Token);
            Server.Start(0);
        }

        public XmppClient Client(string user, string password)
        {
            var client = new XmppClient(user, Domain, password)
            {
                Hostname = "127.0.0.1",
                Port = Server.Port,
                ResolveSrvRecords = false,
                AutoInvoke = false
            };
            clients.Add(client);
            return client;
        }

        /// <summary>
        /// Opens client and waits until its roster has arrived (the login is done then).
        /// </summary>
        public XmppClient Open(XmppClient client)
        {
            var done = new ManualResetEvent(false);
            client.OnRosterEnd += (s, e) => done.Set();
            client.Open();
            if (!done.WaitOne(Wait))
                throw new TimeoutException("login did not finish");
            return client;
        }

        public void Dispose()
        {
            foreach (var client in clients)
                client.Close();
            Server.Stop();
        }

        public static T Await<T>(Action<Action<T>> start) where T : class
        {
            T result = null;
            var done = new ManualResetEvent(false);
            start(value => { result = value; done.Set(); });
            if (!done.WaitOne(Wait))
                throw new TimeoutException();
            return result;
        }
    }
}
