// The stand-in XMPP server for the library's tests and example: the component port (XEP-0114).
// A component connects to its own listener on 127.0.0.1, names its domain in the stream header and
// proves the shared secret with a handshake (SHA-1 of the stream id and the secret). Then stanzas
// that clients address to its domain go to it, and its stanzas go to the clients, each moved
// between the client and the component namespace on the way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Client = Matrix.Xmpp.Client;
using Component = Matrix.Xmpp.Component;
using StreamError = Matrix.Xmpp.Stream.Error;
using StreamErrorCondition = Matrix.Xmpp.Stream.ErrorCondition;

namespace Matrix.Stubs
{
    internal sealed class ComponentListener : ServerModule
    {
        internal static readonly XNamespace ClientNs = new Client.Iq().Name.Namespace;
        internal static readonly XNamespace ComponentNs = new Component.Iq().Name.Namespace;

        private readonly List<ComponentSession> sessions = new List<ComponentSession>();
        private readonly Dictionary<string, ComponentSession> domains = new Dictionary<string, ComponentSession>();
        private TcpListener listener;
        private int count;

        public ComponentListener(XmppServer server) : base(server)
        {
        }

        internal string Secret { get; private set; }

        internal int Start(int port, string secret)
        {
            Secret = secret;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "XmppServer components" }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        internal void Stop()
        {
            TcpListener l = listener;
            listener = null;
            if (l != null)
                l.Stop();
            ComponentSession[] all;
            lock (sessions)
                all = sessions.ToArray();
            foreach (ComponentSession session in all)
                session.Close();
        }

        private void AcceptLoop()
        {
            try
            {
                while (listener != null)
                {
                    var session = new ComponentSession(this, Server, listener.AcceptTcpClient(), Interlocked.Increment(ref count));
                    lock (sessions)
                        sessions.Add(session);
                    new Thread(session.Run) { IsBackground = true, Name = "XmppServer component " + count }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>Makes session the one serving its domain; false when another serves it.</summary>
        internal bool Claim(ComponentSession session)
        {
            lock (sessions)
            {
                if (domains.ContainsKey(session.Domain))
                    return false;
                domains.Add(session.Domain, session);
                return true;
            }
        }

        internal void Remove(ComponentSession session)
        {
            lock (sessions)
            {
                sessions.Remove(session);
                ComponentSession current;
                if (session.Domain != null && domains.TryGetValue(session.Domain, out current) && current == session)
                    domains.Remove(session.Domain);
            }
        }

        /// <summary>A bound client's stanza to a connected component's domain goes to that component,
        /// stamped with the client's full Jid.</summary>
        public override bool OnElement(ClientSession session, XmppXElement element)
        {
            var stanza = element as Stanza;
            if (session.Jid == null || stanza == null)
                return false;
            ComponentSession target = null;
            try
            {
                if (stanza.To != null)
                    lock (sessions)
                        domains.TryGetValue(stanza.To.Server, out target);
            }
            catch (Exception) { } // a malformed 'to' is the server's to answer
            if (target == null)
                return false;
            stanza.From = session.Jid;
            target.Send(Move(stanza, ClientNs, ComponentNs));
            return true;
        }

        /// <summary>
        /// A component's stanza goes to the client sessions it is addressed to: a full Jid reaches
        /// that session; a message or presence to a bare Jid, or to a resource that is not there,
        /// reaches all the user's sessions. Its 'from' must be at the component's domain. A message
        /// or iq that reaches nobody is answered with an error.
        /// </summary>
        internal void FromComponent(ComponentSession component, Stanza stanza)
        {
            Jid from = null, to = null;
            try
            {
                from = stanza.From;
                to = stanza.To;
            }
            catch (Exception)
            {
                Bounce(component, stanza, from, to, ErrorCondition.JidMalformed, ErrorType.Modify);
                return;
            }
            if (from == null || from.Server != component.Domain)
            {
                Bounce(component, stanza, from, to, ErrorCondition.Forbidden, ErrorType.Auth);
                return;
            }
            if (to == null || to.Server != Server.Domain || string.IsNullOrEmpty(to.User))
            {
                Bounce(component, stanza, from, to, ErrorCondition.ServiceUnavailable, ErrorType.Cancel);
                return;
            }
            ClientSession target = to.Resource != null ? Server.FindBound(to) : null;
            List<ClientSession> targets = target != null ? new List<ClientSession> { target }
                : stanza is Client.Iq ? new List<ClientSession>() : Server.SessionsOf(to);
            if (targets.Count == 0)
                Bounce(component, stanza, from, to, ErrorCondition.ServiceUnavailable, ErrorType.Cancel);
            var moved = (Stanza)Move(stanza, ComponentNs, ClientNs);
            foreach (ClientSession s in targets)
                s.Deliver(moved);
        }

        /// <summary>Answers a component's message or iq get/set with an error stanza from its
        /// recipient; errors and results are never answered.</summary>
        private static void Bounce(ComponentSession component, Stanza stanza, Jid from, Jid to, ErrorCondition condition, ErrorType type)
        {
            Stanza reply;
            var iq = stanza as Client.Iq;
            var message = stanza as Client.Message;
            if (iq != null && (iq.Type == IqType.Get || iq.Type == IqType.Set))
                reply = new Component.Iq { Type = IqType.Error };
            else if (message != null && message.Type != MessageType.Error)
                reply = new Component.Message { Type = MessageType.Error };
            else
                return;
            reply.Id = stanza.Id;
            reply.To = from;
            reply.From = to;
            reply.Add(new Component.Error(condition, type));
            component.Send(reply);
        }

        /// <summary>A copy of stanza with every element of namespace from put into namespace to.</summary>
        internal static XmppXElement Move(XElement stanza, XNamespace from, XNamespace to)
        {
            var copy = new XElement(stanza);
            foreach (XElement element in copy.DescendantsAndSelf())
            {
                element.Attributes().Where(a => a.IsNamespaceDeclaration && a.Value == from.NamespaceName).Remove();
                if (element.Name.Namespace == from)
                    element.Name = to + element.Name.LocalName;
            }
            return XmppXElement.LoadXml(copy.ToString(SaveOptions.DisableFormatting));
        }
    }

    /// <summary>One component connection: stream header, handshake, then its stanzas.</summary>
    internal sealed class ComponentSession
    {
        private readonly ComponentListener listener;
        private readonly XmppServer server;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();
        private readonly int number;
        private volatile bool closed;
        private string streamId;
        private bool authenticated;

        public ComponentSession(ComponentListener listener, XmppServer server, TcpClient client, int number)
        {
            this.listener = listener;
            this.server = server;
            this.client = client;
            this.number = number;
            stream = client.GetStream();
        }

        /// <summary>The domain the component named in its stream header.</summary>
        public string Domain { get; private set; }

        public void Run()
        {
            var settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                CloseInput = false
            };
            try
            {
                using (XmlReader reader = XmlReader.Create(stream, settings))
                    ReadStream(reader);
            }
            catch (XmlException ex)
            {
                server.WriteLog("C" + number + " bad XML: " + ex.Message);
                if (!closed)
                    CloseWithError(StreamErrorCondition.BadFormat);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            finally
            {
                Close();
            }
        }

        /// <summary>Node by node, as the client sessions read: the first element is the stream
        /// header, each top-level element is handled as soon as it ends.</summary>
        private void ReadStream(XmlReader reader)
        {
            var open = new Stack<XElement>();
            while (!closed && reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        XElement element = ClientSession.ReadStartTag(reader);
                        bool empty = reader.IsEmptyElement;
                        if (streamId == null)
                        {
                            OnStreamStart(element);
                            break;
                        }
                        if (open.Count > 0)
                            open.Peek().Add(element);
                        if (!empty)
                            open.Push(element);
                        else if (open.Count == 0)
                            Dispatch(element);
                        break;
                    case XmlNodeType.EndElement:
                        if (open.Count == 0)
                        {
                            server.WriteLog("C" + number + " <- end of stream");
                            Send(new Component.Stream().EndTag());
                            return;
                        }
                        XElement done = open.Pop();
                        if (open.Count == 0)
                            Dispatch(done);
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        if (open.Count > 0)
                            open.Peek().Add(new XText(reader.Value));
                        break;
                }
            }
        }

        /// <summary>Answers with a header carrying a new stream id; the component must name a
        /// domain other than the server's own.</summary>
        private void OnStreamStart(XElement header)
        {
            string xml = header.ToString(SaveOptions.DisableFormatting);
            server.WriteLog("C" + number + " <- " + xml + " (header)");
            streamId = Guid.NewGuid().ToString("N");
            var incoming = XmppXElement.LoadXml(xml) as Matrix.Xmpp.Base.Stream;
            Jid to = null;
            try { to = incoming == null ? null : incoming.To; }
            catch (Exception) { }
            var reply = new Component.Stream { Id = streamId };
            if (to != null)
                reply.From = to;
            Send(reply.StartTag());
            if (incoming == null || to == null || to.ToString() == server.Domain)
                CloseWithError(StreamErrorCondition.HostUnknown);
            else
                Domain = to.ToString();
        }

        private void Dispatch(XElement element)
        {
            string xml = element.ToString(SaveOptions.DisableFormatting);
            server.WriteLog("C" + number + " <- " + xml);
            XmppXElement typed = XmppXElement.LoadXml(xml);
            try
            {
                if (authenticated)
                {
                    if (typed is Stanza)
                        listener.FromComponent(this, (Stanza)typed);
                    return;
                }
                // The handshake is the hex SHA-1 of the stream id followed by the secret.
                var handshake = typed as Component.Handshake;
                if (handshake == null || handshake.Value != new Component.Handshake(streamId, listener.Secret).Value)
                    CloseWithError(StreamErrorCondition.NotAuthorized);
                else if (!listener.Claim(this))
                    CloseWithError(StreamErrorCondition.Conflict);
                else
                {
                    authenticated = true;
                    Send(new Component.Handshake());
                }
            }
            catch (Exception ex)
            {
                server.WriteLog("C" + number + " error handling element: " + ex);
            }
        }

        private void CloseWithError(StreamErrorCondition condition)
        {
            Send(new StreamError(condition));
            Send(new Component.Stream().EndTag());
            Close();
        }

        public void Send(XmppXElement element)
        {
            Send(element.ToString(false));
        }

        private void Send(string xml)
        {
            if (closed)
                return;
            server.WriteLog("C" + number + " -> " + xml);
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            try
            {
                lock (writeLock)
                    stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Close()
        {
            if (closed)
                return;
            closed = true;
            listener.Remove(this);
            try { client.Close(); }
            catch (Exception) { }
        }
    }
}
