// The stand-in XMPP server for the library's tests and example: one client connection. It reads
// the client's stream with System.Xml, turns each top-level element into the library's typed
// element and answers with the library's own element classes: stream header and features, SASL,
// resource bind, session, roster get; other stanzas go to the server's routing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Sasl;
using Client = Matrix.Xmpp.Client;
using StreamError = Matrix.Xmpp.Stream.Error;
using StreamErrorCondition = Matrix.Xmpp.Stream.ErrorCondition;
using Stream = System.IO.Stream;

namespace Matrix.Stubs
{
    /// <summary>
    /// Serves one client TCP connection. Run reads the stream node by node with XmlReader and
    /// assembles each top-level element as an XElement. Each element is then reloaded as the
    /// library's typed element and offered first to the server's modules, then to SASL, resource
    /// bind, the session's own iq answers or the server's routing. Writes go out as UTF-8 under
    /// writeLock, which Run also takes when an Upgrade swaps the stream between elements. A
    /// connection moves through a fixed order: stream header, SASL until success, a stream restart,
    /// bind, then stanzas; Close acts once and removes the session from the server.
    /// </summary>
    internal sealed class ClientSession
    {
        private static readonly XName StreamName = new Client.Stream().Name;

        private readonly XmppServer server;
        private readonly TcpClient client;
        private Stream stream;        // the connection, or what Upgrade layered on it
        private Func<Stream, Stream> upgrade;
        private readonly object writeLock = new object();
        private readonly int number;
        private volatile bool closed;
        private bool headerSeen;
        private SaslCheck sasl;
        private string user;          // set by SASL success
        private bool restartedAfterAuth;

        public ClientSession(XmppServer server, TcpClient client, int number)
        {
            this.server = server;
            this.client = client;
            this.number = number;
            stream = client.GetStream();
        }

        /// <summary>The full Jid once a resource is bound.</summary>
        public Jid Jid { get; private set; }

        /// <summary>The user name once SASL has succeeded.</summary>
        public string User
        {
            get { return user; }
            internal set { user = value; }
        }

        /// <summary>
        /// Once the element being handled is done (before the first read, when set then), reading
        /// and writing go on over the stream that next layers on the current one (TLS,
        /// compression); a null from next ends the session.
        /// </summary>
        internal void Upgrade(Func<Stream, Stream> next)
        {
            upgrade = next;
        }

        /// <summary>The stanzas read on this connection so far.</summary>
        internal int StanzasRead { get; private set; }

        #region reading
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
                do
                {
                    if (upgrade != null)
                    {
                        Stream next = upgrade(stream);
                        upgrade = null;
                        if (next == null)
                            break;
                        lock (writeLock)
                            stream = next;
                    }
                    using (XmlReader reader = XmlReader.Create(stream, settings))
                        ReadStream(reader);
                } while (upgrade != null && !closed);
            }
            catch (XmlException ex)
            {
                server.WriteLog("S" + number + " bad XML: " + ex.Message);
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

        /// <summary>
        /// Node by node, never reading past the end of a top-level element before it is handled:
        /// an element starting with no element open and named as the stream is a (new) stream
        /// header, which covers the restart after SASL on the same connection; an end tag with no
        /// element open ends the client's stream.
        /// </summary>
        private void ReadStream(XmlReader reader)
        {
            var open = new Stack<XElement>();
            while (!closed && upgrade == null && reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        XElement element = ReadStartTag(reader);
                        bool empty = reader.IsEmptyElement;
                        if (open.Count == 0 && element.Name == StreamName)
                        {
                            OnStreamStart(element);
                            if (empty)
                                OnStreamEnd();
                            break;
                        }
                        if (open.Count == 0 && !headerSeen)
                        {
                            // The first element must be the stream header (RFC 6120, 4.9.3.9).
                            Send(new Client.Stream { From = new Jid(server.Domain), Version = "1.0" }.StartTag());
                            CloseWithError(StreamErrorCondition.InvalidNamespace);
                            return;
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
                            OnStreamEnd();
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

        /// <summary>The element's name and attributes; namespace declarations are left to LINQ to XML.</summary>
        internal static XElement ReadStartTag(XmlReader reader)
        {
            var element = new XElement(XName.Get(reader.LocalName, reader.NamespaceURI));
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.NamespaceURI != XNamespace.Xmlns.NamespaceName)
                        element.SetAttributeValue(XName.Get(reader.LocalName, reader.NamespaceURI), reader.Value);
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            return element;
        }

        private void Dispatch(XElement element)
        {
            string xml = element.ToString(SaveOptions.DisableFormatting);
            server.WriteLog("S" + number + " <- " + xml);
            XmppXElement typed = XmppXElement.LoadXml(xml);
            if (typed is Stanza)
                StanzasRead++;
            try
            {
                OnElement(typed);
            }
            catch (Exception ex)
            {
                server.WriteLog("S" + number + " error handling element: " + ex);
            }
        }
        #endregion

        #region stream
        private void OnStreamStart(XElement header)
        {
            server.WriteLog("S" + number + " <- " + header.ToString(SaveOptions.DisableFormatting) + " (header)");
            headerSeen = true;
            var incoming = XmppXElement.LoadXml(header.ToString(SaveOptions.DisableFormatting)) as Matrix.Xmpp.Base.Stream;

            var reply = new Client.Stream { From = new Jid(server.Domain), Version = "1.0" };
            reply.Id = Guid.NewGuid().ToString("N");
            Send(reply.StartTag());

            Jid to = null;
            try { to = incoming == null ? null : incoming.To; }
            catch (Exception) { }
            if (to != null && to.ToString() != server.Domain)
            {
                CloseWithError(StreamErrorCondition.HostUnknown);
                return;
            }

            var features = new Matrix.Xmpp.Stream.StreamFeatures();
            if (user == null)
            {
                var mechanisms = new Mechanisms();
                foreach (SaslMechanism mechanism in server.Mechanisms)
                    if (server.IsOffered(mechanism))
                        mechanisms.Add(new Mechanism(mechanism));
                features.Add(mechanisms);
            }
            else
            {
                restartedAfterAuth = true;
                if (Jid == null)
                {
                    features.Add(new Matrix.Xmpp.Bind.Bind());
                    features.Add(new Matrix.Xmpp.Session.Session());
                }
            }
            foreach (ServerModule module in server.Modules)
                module.AddFeatures(this, features);
            Send(features);
        }

        private void OnStreamEnd()
        {
            server.WriteLog("S" + number + " <- end of stream");
            Send(new Client.Stream().EndTag());
            Close();
        }

        private void CloseWithError(StreamErrorCondition condition)
        {
            Send(new StreamError(condition));
            Send(new Client.Stream().EndTag());
            Close();
        }
        #endregion

        #region elements
        private void OnElement(XmppXElement element)
        {
            foreach (ServerModule module in server.Modules)
                if (module.OnElement(this, element))
                    return;
            if (user == null)
            {
                OnSasl(element);
                return;
            }
            if (!restartedAfterAuth)
            {
                CloseWithError(StreamErrorCondition.NotAuthorized);
                return;
            }
            var iq = element as Client.Iq;
            if (Jid == null)
            {
                // Before a resource is bound, only the bind request is accepted (RFC 6120, 7.1).
                if (iq != null && iq.Type == IqType.Set && iq.Element<Matrix.Xmpp.Bind.Bind>() != null)
                    OnBind(iq, iq.Element<Matrix.Xmpp.Bind.Bind>());
                else
                    CloseWithError(StreamErrorCondition.NotAuthorized);
                return;
            }
            if (iq != null)
                OnIq(iq);
            else if (element is Client.Message || element is Client.Presence)
                server.Route(this, (Stanza)element);
            else
                server.WriteLog("S" + number + " ignored: not a stanza");
        }

        private void OnSasl(XmppXElement element)
        {
            SaslStep step;
            var auth = element as Auth;
            var response = element as Response;
            try
            {
                if (auth != null)
                {
                    SaslMechanism mechanism = auth.SaslMechanism;
                    sasl = server.IsOffered(mechanism) ? SaslCheck.Create(mechanism, server) : null;
                    step = sasl == null ? SaslStep.Fail(FailureCondition.InvalidMechanism) : sasl.Start(auth);
                }
                else if (response != null && sasl != null)
                    step = sasl.Step(response);
                else
                {
                    CloseWithError(StreamErrorCondition.NotAuthorized);
                    return;
                }
            }
            catch (FormatException)
            {
                step = SaslStep.Fail(FailureCondition.IncorrectEncoding);
            }
            catch (ArgumentException)
            {
                step = SaslStep.Fail(FailureCondition.IncorrectEncoding);
            }

            if (step.IsChallenge)
            {
                Send(new Challenge { Bytes = step.Data });
                return;
            }
            if (step.IsSuccess)
            {
                var success = new Success();
                if (step.Data != null)
                    success.Value = step.Data.Length == 0 ? "=" : Convert.ToBase64String(step.Data);
                user = sasl.User;
                sasl = null;
                Send(success);
                return;
            }
            sasl = null;
            Send(new Failure(step.Condition));
        }

        private void OnBind(Client.Iq iq, Matrix.Xmpp.Bind.Bind bind)
        {
            string resource = bind.Resource;
            if (!string.IsNullOrEmpty(resource))
            {
                try { resource = Jid.PrepareResource(resource); }
                catch (Exception)
                {
                    SendError(iq, ErrorCondition.BadRequest, ErrorType.Modify);
                    return;
                }
            }
            Jid = server.BindResource(this, user, resource);
            var reply = new Client.Iq { Type = IqType.Result, Id = iq.Id, To = Jid };
            reply.Add(new Matrix.Xmpp.Bind.Bind { Jid = Jid });
            Send(reply);
        }

        private void OnIq(Client.Iq iq)
        {
            Jid to;
            try { to = iq.To; }
            catch (Exception)
            {
                server.Route(this, iq); // answers jid-malformed
                return;
            }
            // No 'to', the domain and the user's own bare Jid are the server's to answer.
            bool forServer = to == null || to.ToString() == server.Domain || to.ToString() == Jid.Bare;
            if (!forServer)
            {
                server.Route(this, iq);
                return;
            }
            if (iq.Type == IqType.Result || iq.Type == IqType.Error)
                return;
            XmppXElement query = iq.Query;
            // Session sets get a bare result, roster gets an empty roster, and roster sets
            // feature-not-implemented. This differs from a server following RFC 6121, which must
            // store a roster set and push the change to the user's resources.
            if (query is Matrix.Xmpp.Session.Session && iq.Type == IqType.Set)
                Send(Result(iq));
            else if (query is Matrix.Xmpp.Roster.Roster && iq.Type == IqType.Get)
            {
                // The items this server holds for the user: none yet.
                Client.Iq result = Result(iq);
                result.Add(new Matrix.Xmpp.Roster.Roster());
                Send(result);
            }
            else if (query is Matrix.Xmpp.Roster.Roster)
                SendError(iq, ErrorCondition.FeatureNotImplemented, ErrorType.Cancel);
            else if (query is Matrix.Xmpp.Bind.Bind)
                SendError(iq, ErrorCondition.NotAllowed, ErrorType.Cancel);
            else
                SendError(iq, ErrorCondition.ServiceUnavailable, ErrorType.Cancel);
        }

        private Client.Iq Result(Client.Iq iq)
        {
            var result = new Client.Iq { Type = IqType.Result, Id = iq.Id, To = Jid };
            if (iq.To != null)
                result.From = iq.To;
            return result;
        }

        private void SendError(Client.Iq iq, ErrorCondition condition, ErrorType type)
        {
            var error = new Client.Iq { Type = IqType.Error, Id = iq.Id };
            if (Jid != null)
                error.To = Jid;
            error.From = iq.To ?? new Jid(server.Domain);
            error.Add(new Client.Error(condition, type));
            Send(error);
        }
        #endregion

        #region writing
        /// <summary>Sends a routed stanza unless a module keeps it from this session.</summary>
        public void Deliver(Stanza stanza)
        {
            foreach (ServerModule module in server.Modules)
                if (!module.AllowDelivery(this, stanza))
                    return;
            Send(stanza);
        }

        public void Send(XmppXElement element)
        {
            Send(element.ToString(false));
        }

        public void Send(string xml)
        {
            if (closed)
                return;
            server.WriteLog("S" + number + " -> " + xml);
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
            server.Remove(this);
            try { client.Close(); }
            catch (Exception) { }
        }
        #endregion
    }
}
