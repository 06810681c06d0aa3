// The stand-in XMPP server for the library's tests and example: the listener on 127.0.0.1, the
// accounts, the bound sessions and the routing of message, presence and iq stanzas between them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Sasl;
using Client = Matrix.Xmpp.Client;

namespace Matrix.Stubs
{
    /// <summary>
    /// A small XMPP server speaking the library's own dialect. Tests start it in-process:
    /// <c>var server = new XmppServer("example.com", accounts, "token"); server.Start(0);</c>
    /// then connect to 127.0.0.1:<see cref="Port"/>, and <see cref="Stop"/> it at the end.
    /// </summary>
    public class XmppServer : IDisposable
    {
        /// <summary>The iteration count of each account's SCRAM-SHA-1 keys.</summary>
        public const int ScramIterations = 4096;

        internal sealed class Account
        {
            public string User;
            public string Password;
            public byte[] Salt;
            public int Iterations;
            public byte[] StoredKey;
            public byte[] ServerKey;
        }

        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly object sync = new object();
        private readonly List<ClientSession> sessions = new List<ClientSession>();
        private readonly Dictionary<string, ClientSession> bound = new Dictionary<string, ClientSession>();
        private readonly HashSet<string> anonymousUsers = new HashSet<string>();
        private TcpListener listener;
        private Thread acceptThread;
        private int sessionCount;

        /// <summary>The parts the features add, each created once for this server.</summary>
        internal readonly List<ServerModule> Modules = new List<ServerModule>();

        /// <param name="domain">The server's domain, the host part of every Jid it serves.</param>
        /// <param name="accounts">User name to password.</param>
        /// <param name="token">The token the token mechanisms accept (none: they are not offered).</param>
        public XmppServer(string domain, IDictionary<string, string> accounts, string token = null)
        {
            Domain = Jid.PrepareServer(domain);
            Token = token;
            foreach (KeyValuePair<string, string> pair in accounts ?? new Dictionary<string, string>())
            {
                Account account = NewAccount(pair.Key, pair.Value);
                this.accounts[account.User] = account;
                if (TokenUser == null)
                    TokenUser = account.User;
            }
            foreach (Type type in typeof(ServerModule).Assembly.GetTypes())
                if (type.IsSubclassOf(typeof(ServerModule)) && !type.IsAbstract)
                    Modules.Add((ServerModule)Activator.CreateInstance(type, this));
            Mechanisms = new List<SaslMechanism>
            {
                SaslMechanism.ScramSha1, SaslMechanism.DigestMd5, SaslMechanism.Plain,
                SaslMechanism.XOauth2, SaslMechanism.XMessengerOauth2, SaslMechanism.XFacebookPlatform,
                SaslMechanism.Facebook, SaslMechanism.Anonymous
            };
        }

        public string Domain { get; private set; }

        public string Token { get; private set; }

        private string tokenUser;

        /// <summary>The user the token belongs to; by default the first account given.</summary>
        public string TokenUser
        {
            get { return tokenUser; }
            set { tokenUser = value == null ? null : Jid.PrepareUser(value); }
        }

        /// <summary>The mechanisms offered, in this order (the token ones only with a token).</summary>
        public List<SaslMechanism> Mechanisms { get; private set; }

        /// <summary>The bound port, once started.</summary>
        public int Port { get; private set; }

        /// <summary>When set, every XML read and written is written here, one line each.</summary>
        public TextWriter Log { get; set; }

        /// <summary>Listens on 127.0.0.1 at port, or at a free port when port is 0.</summary>
        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "XmppServer accept" };
            acceptThread.Start();
        }

        private BoshEndpoint bosh;

        /// <summary>
        /// Starts the BOSH connection manager on http://127.0.0.1:port/ (a free port when port is
        /// 0); it reaches this server at <see cref="Port"/>. Returns the bound port.
        /// </summary>
        public int StartBosh(int port = 0)
        {
            bosh = new BoshEndpoint(this);
            return bosh.Start(port);
        }

        /// <summary>
        /// Starts the component port (XEP-0114) on 127.0.0.1:port (a free port when port is 0): a
        /// component whose handshake proves secret serves the domain it names. Returns the bound port.
        /// </summary>
        public int StartComponents(int port, string secret)
        {
            return Modules.OfType<ComponentListener>().Single().Start(port, secret);
        }

        /// <summary>
        /// With a certificate (see <see cref="Certificates"/>), STARTTLS is offered, old-style SSL
        /// can be started, and a client certificate that it issued logs in with SASL EXTERNAL.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        /// <summary>Whether zlib stream compression is offered after SASL (by default it is).</summary>
        public bool Compression { get; set; } = true;

        /// <summary>
        /// Starts old-style SSL on 127.0.0.1:port (a free port when port is 0): TLS with
        /// <see cref="Certificate"/> from the first byte, then the same streams. Returns the bound port.
        /// </summary>
        public int StartSsl(int port = 0)
        {
            return Modules.OfType<TransportModule>().Single().StartSsl(port);
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Stop()
        {
            Modules.OfType<TransportModule>().Single().Stop();
            Modules.OfType<ComponentListener>().Single().Stop();
            if (bosh != null)
                bosh.Stop();
            TcpListener l = listener;
            listener = null;
            if (l != null)
                l.Stop();
            ClientSession[] all;
            lock (sync)
                all = sessions.ToArray();
            foreach (ClientSession session in all)
                session.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The full Jids bound at this moment.</summary>
        public IList<Jid> BoundJids
        {
            get
            {
                lock (sync)
                    return bound.Values.Select(s => s.Jid).ToList();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (listener != null)
                    Serve(listener.AcceptTcpClient(), null);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>Runs a session on an accepted connection; prepare, when given, sees the
        /// session before its thread starts.</summary>
        internal void Serve(TcpClient client, Action<ClientSession> prepare)
        {
            var session = new ClientSession(this, client, Interlocked.Increment(ref sessionCount));
            lock (sync)
                sessions.Add(session);
            if (prepare != null)
                prepare(session);
            new Thread(session.Run) { IsBackground = true, Name = "XmppServer session " + sessionCount }.Start();
        }

        internal void WriteLog(string line)
        {
            TextWriter log = Log;
            if (log == null)
                return;
            lock (log)
                log.WriteLine(line);
        }

        #region accounts
        private static Account NewAccount(string user, string password)
        {
            var account = new Account
            {
                User = Jid.PrepareUser(user),
                Password = password,
                Salt = new byte[16],
                Iterations = ScramIterations
            };
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(account.Salt);
            // RFC 5802: SaltedPassword = Hi(Normalize(password), salt, i), ClientKey =
            // HMAC(SaltedPassword, "Client Key"), StoredKey = H(ClientKey), ServerKey =
            // HMAC(SaltedPassword, "Server Key").
            byte[] salted;
            using (var pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(SaslCheck.SaslPrep(password)), account.Salt, account.Iterations))
                salted = pbkdf2.GetBytes(20);
            using (var sha1 = SHA1.Create())
                account.StoredKey = sha1.ComputeHash(ScramSha1Check.Hmac(salted, "Client Key"));
            account.ServerKey = ScramSha1Check.Hmac(salted, "Server Key");
            return account;
        }

        /// <summary>The account of a user name as the client wrote it, or null.</summary>
        internal Account FindAccount(string user)
        {
            string prepared;
            try { prepared = Jid.PrepareUser(user); }
            catch (Exception) { return null; }
            Account account;
            return accounts.TryGetValue(prepared, out account) ? account : null;
        }

        /// <summary>In-band registration: creates the account of user (false when it exists), or
        /// changes its password, or removes it when password is null (false when it is missing).</summary>
        internal bool SetAccount(string user, string password, bool create)
        {
            lock (sync)
            {
                Account account = FindAccount(user);
                if (create ? account != null : account == null)
                    return false;
                if (password == null)
                    accounts.Remove(account.User);
                else
                {
                    account = NewAccount(user, password);
                    accounts[account.User] = account;
                }
                return true;
            }
        }

        internal string NewAnonymousUser()
        {
            lock (sync)
            {
                while (true)
                {
                    var bytes = new byte[6];
                    using (var rng = RandomNumberGenerator.Create())
                        rng.GetBytes(bytes);
                    string user = "anon" + string.Concat(bytes.Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
                    if (!accounts.ContainsKey(user) && anonymousUsers.Add(user))
                        return user;
                }
            }
        }

        internal bool IsOffered(SaslMechanism mechanism)
        {
            bool needsToken = mechanism == SaslMechanism.XOauth2 || mechanism == SaslMechanism.XMessengerOauth2
                || mechanism == SaslMechanism.Facebook || mechanism == SaslMechanism.XFacebookPlatform;
            return Mechanisms.Contains(mechanism) && (!needsToken || !string.IsNullOrEmpty(Token));
        }
        #endregion

        #region sessions
        /// <summary>Binds user to the requested resource, or to a generated one when none is
        /// requested or the requested one is taken by another session.</summary>
        internal Jid BindResource(ClientSession session, string user, string resource)
        {
            lock (sync)
            {
                string candidate = string.IsNullOrEmpty(resource) ? NewResource() : resource;
                Jid jid = new Jid(user + "@" + Domain + "/" + candidate);
                while (bound.ContainsKey(jid.ToString()))
                    jid = new Jid(user + "@" + Domain + "/" + (string.IsNullOrEmpty(resource) ? string.Empty : resource + "-") + NewResource());
                bound.Add(jid.ToString(), session);
                return jid;
            }
        }

        private static string NewResource()
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return string.Concat(bytes.Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
        }

        internal void Remove(ClientSession session)
        {
            foreach (ServerModule module in Modules)
                module.OnSessionEnded(session);
            lock (sync)
            {
                sessions.Remove(session);
                if (session.Jid != null)
                {
                    ClientSession current;
                    if (bound.TryGetValue(session.Jid.ToString(), out current) && current == session)
                        bound.Remove(session.Jid.ToString());
                    if (anonymousUsers.Contains(session.Jid.User) && !bound.Values.Any(s => s.Jid.User == session.Jid.User))
                        anonymousUsers.Remove(session.Jid.User);
                }
            }
        }

        internal ClientSession FindBound(Jid jid)
        {
            lock (sync)
            {
                ClientSession session;
                return bound.TryGetValue(jid.ToString(), out session) ? session : null;
            }
        }

        internal List<ClientSession> SessionsOf(Jid jid)
        {
            lock (sync)
                return bound.Values.Where(s => s.Jid.Bare == jid.Bare).ToList();
        }
        #endregion

        #region routing
        /// <summary>
        /// Routes a stanza from a bound session to the session(s) it is addressed to, stamped with
        /// the sender's full Jid. A message or iq that reaches nobody is answered with an error.
        /// </summary>
        internal void Route(ClientSession sender, Stanza stanza)
        {
            Jid to;
            try { to = stanza.To; }
            catch (Exception)
            {
                ReplyError(sender, stanza, ErrorCondition.JidMalformed, ErrorType.Modify);
                return;
            }
            stanza.From = sender.Jid;

            if (stanza is Client.Presence)
            {
                // Presence without a recipient goes to the contacts (RosterModule has taken it
                // before this); directed presence to nobody is dropped (RFC 6121, 4.6).
                if (to == null || to.Server != Domain || string.IsNullOrEmpty(to.User))
                    return;
                ClientSession target = to.Resource != null ? FindBound(to) : null;
                IEnumerable<ClientSession> targets = target != null ? new[] { target }
                    : to.Resource == null ? SessionsOf(to) : new List<ClientSession>();
                foreach (ClientSession s in targets)
                    s.Deliver(stanza);
                return;
            }

            if (stanza is Client.Message)
            {
                var message = (Client.Message)stanza;
                if (to == null)
                    to = new Jid(sender.Jid.Bare);
                if (to.Server != Domain)
                {
                    ReplyError(sender, stanza, ErrorCondition.RemoteServerNotFound, ErrorType.Cancel);
                    return;
                }
                ClientSession target = to.Resource != null ? FindBound(to) : null;
                // A message to a bare Jid, or to a resource that is not there, reaches all that
                // user's sessions (RFC 6121, 8.5.2 and 8.5.3.2.1).
                List<ClientSession> targets = target != null ? new List<ClientSession> { target }
                    : !string.IsNullOrEmpty(to.User) && message.Type != MessageType.GroupChat && message.Type != MessageType.Error
                        ? SessionsOf(to) : new List<ClientSession>();
                if (targets.Count == 0)
                    ReplyError(sender, stanza, ErrorCondition.ServiceUnavailable, ErrorType.Cancel);
                foreach (ClientSession s in targets)
                    s.Deliver(stanza);
                return;
            }

            if (stanza is Client.Iq)
            {
                var iq = (Client.Iq)stanza;
                if (to != null && to.Server != Domain)
                {
                    ReplyError(sender, stanza, ErrorCondition.RemoteServerNotFound, ErrorType.Cancel);
                    return;
                }
                // Only a full Jid reaches a client; an iq to a bare Jid or to the domain is the
                // server's, and the server answers what it does not handle (RFC 6120, 8.4).
                ClientSession target = to != null && to.Resource != null && !string.IsNullOrEmpty(to.User) ? FindBound(to) : null;
                if (target != null)
                    target.Deliver(stanza);
                else
                    ReplyError(sender, stanza, ErrorCondition.ServiceUnavailable, ErrorType.Cancel);
            }
        }

        /// <summary>Answers a message or an iq get/set with an error stanza from its recipient;
        /// errors and results are never answered.</summary>
        internal void ReplyError(ClientSession sender, Stanza stanza, ErrorCondition condition, ErrorType type)
        {
            Stanza reply;
            var iq = stanza as Client.Iq;
            var message = stanza as Client.Message;
            if (iq != null && (iq.Type == IqType.Get || iq.Type == IqType.Set))
                reply = new Client.Iq { Type = IqType.Error };
            else if (message != null && message.Type != MessageType.Error)
                reply = new Client.Message { Type = MessageType.Error };
            else
                return;
            reply.Id = stanza.Id;
            reply.To = sender.Jid;
            try { reply.From = stanza.To ?? new Jid(Domain); }
            catch (Exception) { reply.From = new Jid(Domain); }
            reply.Add(new Client.Error(condition, type));
            sender.Send(reply);
        }
        #endregion
    }
}
