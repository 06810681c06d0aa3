// The stand-in XMPP server for the library's tests and example: a plain stand-in of a BOSH
// connection manager on http://127.0.0.1:<port>/. Each BOSH session is carried to the server's own
// TCP port as an ordinary TCP client of it, as a real connection manager does: the stanzas of each
// request body are written to that stream in request id order, and what the server writes back is
// answered to the held requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Matrix.Xml;
using Body = Matrix.Xmpp.Bosh.Body;
using BodyType = Matrix.Xmpp.Bosh.Type;
using Client = Matrix.Xmpp.Client;

namespace Matrix.Stubs
{
    internal sealed class BoshEndpoint
    {
        /// <summary>The session limits this connection manager grants (seconds).</summary>
        internal const int MaxWait = 60, Inactivity = 60, Polling = 2;

        private readonly XmppServer server;
        private readonly Dictionary<string, BoshSession> sessions = new Dictionary<string, BoshSession>();
        private HttpListener listener;
        private Timer timer;

        public BoshEndpoint(XmppServer server)
        {
            this.server = server;
        }

        internal XmppServer Server
        {
            get { return server; }
        }

        /// <summary>Listens at port, or at a free port when port is 0; returns the port.</summary>
        public int Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture) + "/");
            listener.Start();
            listener.BeginGetContext(OnContext, listener);
            timer = new Timer(OnTick, null, 1000, 1000);
            return port;
        }

        public void Stop()
        {
            if (timer != null)
                timer.Dispose();
            if (listener != null)
                listener.Close();
            foreach (BoshSession session in Snapshot())
                session.End("system-shutdown");
        }

        private BoshSession[] Snapshot()
        {
            lock (sessions)
                return sessions.Values.ToArray();
        }

        internal void Remove(BoshSession session)
        {
            lock (sessions)
                sessions.Remove(session.Sid);
        }

        private void OnContext(IAsyncResult ar)
        {
            var l = (HttpListener)ar.AsyncState;
            HttpListenerContext context;
            try
            {
                context = l.EndGetContext(ar);
                l.BeginGetContext(OnContext, l);
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                Handle(context);
            }
            catch (Exception ex)
            {
                server.WriteLog("BOSH error: " + ex);
                Answer(context, new Body(), "internal-server-error");
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            server.WriteLog("B <- " + text);
            Body body;
            try { body = context.Request.HttpMethod == "POST" ? XmppXElement.LoadXml(text) as Body : null; }
            catch (Exception) { body = null; }
            if (body == null)
            {
                Answer(context, new Body(), "bad-request");
                return;
            }
            if (string.IsNullOrEmpty(body.Sid))
            {
                CreateSession(context, body);
                return;
            }
            BoshSession session;
            lock (sessions)
                sessions.TryGetValue(body.Sid, out session);
            if (session == null)
                Answer(context, new Body(), "item-not-found");
            else
                session.Request(context, body);
        }

        private void CreateSession(HttpListenerContext context, Body body)
        {
            if (body.Rid <= 0)
            {
                Answer(context, new Body(), "bad-request");
                return;
            }
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            string sid = string.Concat(bytes.Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(IPAddress.Loopback, server.Port);
            }
            catch (SocketException)
            {
                tcp.Close();
                Answer(context, new Body(), "remote-connection-failed");
                return;
            }
            var session = new BoshSession(this, sid, body, tcp);
            lock (sessions)
                sessions.Add(sid, session);
            session.Open(context);
        }

        /// <summary>
        /// Answers one request with body; with a condition (empty: none given) as the end of the
        /// session.
        /// </summary>
        internal void Answer(HttpListenerContext context, Body body, string condition)
        {
            if (condition != null)
            {
                body.Type = BodyType.Terminate;
                if (condition.Length > 0)
                    body.SetAttribute("condition", condition);
            }
            string xml = body.ToString(false);
            server.WriteLog("B -> " + xml);
            byte[] data = Encoding.UTF8.GetBytes(xml);
            try
            {
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client has given up this request
            }
        }

        private void OnTick(object state)
        {
            foreach (BoshSession session in Snapshot())
                session.Tick();
        }
    }

    /// <summary>One BOSH session and its TCP stream to the server.</summary>
    internal sealed class BoshSession
    {
        private sealed class Held
        {
            public HttpListenerContext Context;
            public DateTime Since;
        }

        private readonly BoshEndpoint endpoint;
        private readonly TcpClient tcp;
        private readonly NetworkStream stream;
        private readonly string domain;
        private readonly int wait, hold;
        private readonly List<Held> held = new List<Held>();
        private readonly List<XElement> outgoing = new List<XElement>();
        private readonly SortedDictionary<long, KeyValuePair<HttpListenerContext, Body>> early = new SortedDictionary<long, KeyValuePair<HttpListenerContext, Body>>();
        private long lastRid;
        private string key;
        private bool created, ended;
        private DateTime idleSince = DateTime.UtcNow;

        public BoshSession(BoshEndpoint endpoint, string sid, Body body, TcpClient tcp)
        {
            this.endpoint = endpoint;
            this.tcp = tcp;
            stream = tcp.GetStream();
            Sid = sid;
            Jid to = body.To;
            domain = to == null ? endpoint.Server.Domain : to.ToString();
            wait = body.Wait > 0 ? Math.Min(body.Wait, BoshEndpoint.MaxWait) : BoshEndpoint.MaxWait;
            hold = body.Hold > 0 ? 1 : 0;
            lastRid = body.Rid;
            key = body.NewKey;
        }

        public string Sid { get; private set; }

        /// <summary>The number of requests the client may have open at once.</summary>
        private int Requests
        {
            get { return hold + 1; }
        }

        /// <summary>Opens the stream to the server and holds the creation request for its answer.</summary>
        public void Open(HttpListenerContext context)
        {
            lock (this)
            {
                held.Add(new Held { Context = context, Since = DateTime.UtcNow });
                WriteHeader();
            }
            new Thread(ReadServer) { IsBackground = true, Name = "BOSH session " + Sid }.Start();
        }

        public void Request(HttpListenerContext context, Body body)
        {
            lock (this)
            {
                if (ended)
                {
                    endpoint.Answer(context, new Body(), "item-not-found");
                    return;
                }
                // A request id must be new and within the window of requests the client may have
                // open; requests that arrive ahead of one still missing wait for it (XEP-0124, 14).
                if (body.Rid <= lastRid || body.Rid > lastRid + Requests || early.ContainsKey(body.Rid))
                {
                    endpoint.Answer(context, new Body(), "item-not-found");
                    End("item-not-found");
                    return;
                }
                early.Add(body.Rid, new KeyValuePair<HttpListenerContext, Body>(context, body));
                KeyValuePair<HttpListenerContext, Body> next;
                while (!ended && early.TryGetValue(lastRid + 1, out next))
                {
                    early.Remove(++lastRid);
                    Process(next.Key, next.Value);
                }
                Flush();
            }
        }

        private void Process(HttpListenerContext context, Body body)
        {
            // In a secure session each key hashed once gives the key before it (XEP-0124, 15).
            if (key != null)
            {
                if (body.Key == null || !string.Equals(Sha1Hex(body.Key), key, StringComparison.OrdinalIgnoreCase))
                {
                    endpoint.Answer(context, new Body(), "item-not-found");
                    End("item-not-found");
                    return;
                }
                key = body.NewKey ?? body.Key;
            }
            if (body.XmppRestart)
                WriteHeader();
            foreach (XElement element in body.Elements())
                Write(element.ToString(SaveOptions.DisableFormatting));
            if (body.Type == BodyType.Terminate)
            {
                held.Add(new Held { Context = context, Since = DateTime.UtcNow });
                End(string.Empty);
                return;
            }
            held.Add(new Held { Context = context, Since = DateTime.UtcNow });
        }

        /// <summary>
        /// Answers the oldest held requests while more are held than allowed, or while there is
        /// data for the client.
        /// </summary>
        private void Flush()
        {
            while (held.Count > 0 && (held.Count > hold || outgoing.Count > 0))
                AnswerOldest(null);
        }

        private void AnswerOldest(string condition)
        {
            HttpListenerContext context = held[0].Context;
            held.RemoveAt(0);
            var body = new Body();
            body.DeclareStreamPrefix();
            if (!created)
            {
                // The first answer is the session creation response with the session's limits.
                created = true;
                body.DeclareXmppPrefix();
                body.Sid = Sid;
                body.Wait = wait;
                body.Hold = hold;
                body.SetAttribute("requests", Requests);
                body.Polling = BoshEndpoint.Polling;
                body.Inactivity = BoshEndpoint.Inactivity;
                body.Version = "1.6";
                body.XmppVersion = "1.0";
                body.SetAttribute("from", domain);
            }
            foreach (XElement element in outgoing)
                body.Add(element);
            outgoing.Clear();
            if (held.Count == 0)
                idleSince = DateTime.UtcNow;
            endpoint.Answer(context, body, condition);
        }

        /// <summary>Answers requests held longer than wait, and ends a session idle too long.</summary>
        public void Tick()
        {
            lock (this)
            {
                while (!ended && held.Count > 0 && (DateTime.UtcNow - held[0].Since).TotalSeconds >= wait)
                    AnswerOldest(null);
                if (!ended && held.Count == 0 && early.Count == 0 && (DateTime.UtcNow - idleSince).TotalSeconds > BoshEndpoint.Inactivity)
                    End(string.Empty);
            }
        }

        /// <summary>
        /// Ends the session: every request still open gets the terminate body, with the condition
        /// unless it is empty, and the stream to the server is closed.
        /// </summary>
        public void End(string condition)
        {
            lock (this)
            {
                if (ended)
                    return;
                ended = true;
                endpoint.Remove(this);
                while (held.Count > 0)
                    AnswerOldest(condition);
                foreach (KeyValuePair<HttpListenerContext, Body> pair in early.Values)
                    endpoint.Answer(pair.Key, new Body(), condition);
                early.Clear();
                Write(new Client.Stream().EndTag());
            }
            tcp.Close();
        }

        private void WriteHeader()
        {
            Write(new Client.Stream { To = new Jid(domain), Version = "1.0" }.StartTag());
        }

        private void Write(string xml)
        {
            byte[] data = Encoding.UTF8.GetBytes(xml);
            try { stream.Write(data, 0, data.Length); }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads the server's stream: each top-level element goes to the client; a stream header
        /// (also the one after a restart) is not passed on; the end of the stream ends the session.
        /// </summary>
        private void ReadServer()
        {
            var settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                CloseInput = false
            };
            XName streamName = new Client.Stream().Name;
            try
            {
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    var open = new Stack<XElement>();
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            var element = new XElement(XName.Get(reader.LocalName, reader.NamespaceURI));
                            bool empty = reader.IsEmptyElement;
                            if (reader.MoveToFirstAttribute())
                                do
                                {
                                    if (reader.NamespaceURI != XNamespace.Xmlns.NamespaceName)
                                        element.SetAttributeValue(XName.Get(reader.LocalName, reader.NamespaceURI), reader.Value);
                                } while (reader.MoveToNextAttribute());
                            if (open.Count == 0 && element.Name == streamName)
                                continue;
                            if (open.Count > 0)
                                open.Peek().Add(element);
                            if (!empty)
                                open.Push(element);
                            else if (open.Count == 0)
                                ToClient(element);
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (open.Count == 0)
                                break;
                            XElement done = open.Pop();
                            if (open.Count == 0)
                                ToClient(done);
                        }
                        else if (open.Count > 0 && (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA
                            || reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.SignificantWhitespace))
                            open.Peek().Add(new XText(reader.Value));
                    }
                }
            }
            catch (Exception) { }
            // The server has closed the stream: what it sent last goes with the terminate body.
            End(string.Empty);
        }

        private void ToClient(XElement element)
        {
            lock (this)
            {
                outgoing.Add(element);
                Flush();
            }
        }

        private static string Sha1Hex(string text)
        {
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
        }
    }
}
