using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Matrix.Net;
using Matrix.Net.Proxy;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.StreamManagement;
using Matrix.Xmpp.StreamManagement.Ack;
using Stream=Matrix.Xmpp.Base.Stream;

namespace Matrix
{
	/// <summary>
	/// This abstract class provides the foundation for the development of XMPP clients and servers.
	/// </summary>
    [ToolboxItem(false)]
	public abstract class XmppStream : Component
	{
		#region << Constructor(s) >>
		/// <summary>
		/// Initializes a new instance of the <see cref="XmppStream"/> class.
		/// </summary>
		public XmppStream(StreamType type)
		{
            Dispatcher = null;
            SetStreamActive(false);

			streamType = type;

			// create and initialize the stream parser
			transportSocket = new ClientSocket();

			transportSocket.OnConnect += new EventHandler<EventArgs>(OnSocketConnect);
			transportSocket.OnDisconnect += new EventHandler<EventArgs>(OnSocketDisconnect);
			transportSocket.OnSend += new EventHandler<SocketEventArgs>(OnSocketSend);
			transportSocket.OnSent += new EventHandler<SocketEventArgs>(OnSocketSent);
			transportSocket.OnReceive += new EventHandler<SocketEventArgs>(OnSocketReceive);
			transportSocket.OnError += new EventHandler<ExceptionEventArgs>(OnSocketError);
			transportSocket.OnValidateCertificate += new RemoteCertificateValidationCallback(OnSocketValidateCertificate);


			xmppStreamParser = new XmppStreamParser();
			xmppStreamParser.OnStreamStart += new EventHandler<StanzaEventArgs>(XmppStreamParser_OnStreamStart);
			xmppStreamParser.OnStreamElement += new EventHandler<StanzaEventArgs>(XmppStreamParser_OnStreamElement);
			xmppStreamParser.OnStreamEnd += new EventHandler<EventArgs>(XmppStreamParser_OnStreamEnd);
			xmppStreamParser.OnStreamError += new EventHandler<ExceptionEventArgs>(XmppStreamParser_OnStreamError);
			xmppStreamParser.OnError += new EventHandler<ExceptionEventArgs>(XmppStreamParser_OnError);
		}
		#endregion

        #region << Events >>
        /// <summary>
        /// Raised when XML data has been received.
        /// </summary>
        [Category("Debug")]
        public event EventHandler<TextEventArgs> OnReceiveXml;

        /// <summary>
        /// Raised when XML data has been sent
        /// </summary>
        [Category("Debug")]
        public event EventHandler<TextEventArgs> OnSendXml;

        /// <summary>
        /// Raised when an error occurs during parsing of an XMPP stream. This is a stream error handler.
        /// </summary>
        [Category("Error handling")]
        public event EventHandler<ExceptionEventArgs> OnXmlError;

        /// <summary>
        /// Fires when a &lt;stream:error/&gt; is received.
        /// </summary>
        [Category("Error handling")]
        public event EventHandler<StreamErrorEventArgs> OnStreamError;

        /// <summary>
        /// Fires whenever an exception is thrown.
        /// </summary>
        [Category("Error handling")]
        public event EventHandler<ExceptionEventArgs> OnError;

        /// <summary>
        /// Raised when the certificate must be validated.
        /// </summary>
        public event EventHandler<CertificateEventArgs> OnValidateCertificate;

        /// <summary>
        /// Fires whenever login has been successfully performed.
        /// </summary>
        [Category("XMPP")]
        public event EventHandler<EventArgs> OnLogin;

        /// <summary>
        /// Raised when stream encryption (TLS) has been negotiated.
        /// </summary>
        [Category("XMPP")]
        public EventHandler<EventArgs> OnTls;

        /// <summary>
        /// Raised when Stream Management has been enabled.
        /// </summary>
        [Category("XMPP")]
        public EventHandler<EventArgs> OnStreamManagement;

        /// <summary>
        /// Fires whenever stream authentication (SASL) did not succeed.
        /// </summary>
        [Category("Error handling")]
        public event EventHandler<SaslEventArgs> OnAuthError;

        /// <summary>
        /// Fires when the connection with the XMPP server has been closed.
        /// </summary>
        [Category("XMPP")]
        public event EventHandler<EventArgs> OnClose;

        /// <summary>
        /// Fires whenever the component needs to create a new <see cref="T:WebRequest"/>.
        /// Use this event to add a client cert to your request.
        /// </summary>
        [Category("Network")]
        public event EventHandler<WebRequestEventArgs> OnCreateWebRequest;

        /// <summary>
        /// Raised just before the body tag will be send to the BOSH connection manager.
        /// </summary>
        [Category("Network")]
        public event EventHandler<BoshSessionRequestEventArgs> OnCreateBoshSession;


        /// <summary>
        /// Raised when a stanza has been sent.
        /// </summary>
        [Category("Network")]
        public event EventHandler<StanzaSentEventArgs> OnStanzaSent;
        #endregion

        #region << Private/Internal members >>
        private StreamType streamType;

        internal BaseSocket transportSocket;

        internal bool sessionClosed;

        internal int outgoingStanzaCount, handledStanzaCount;

        internal bool streamManagementEnabled;
        internal bool streamManagementPending;
        internal bool streamManagementResume;
        internal string streamManagementId;

        protected bool prebind;

        private Timer keepAliveTimer;
        private readonly Queue<int> seqQueue = new Queue<int>();
        private readonly object seqLock = new object();

        // gets called back after a SM ack has been received. it then invokes the
        // ack callback delegate and removes the item from the list
        List<PendingAck> requestAckList = new List<PendingAck>();

        private bool endStreamSent;

        private bool startStreamSent;

        /// <summary>
        /// The outgoing stream header.
        /// </summary>
        protected Stream outgoingStreamHeader;

        /// <summary>
        /// The incoming stream header.
        /// </summary>
        protected Stream incomingStreamHeader;

        /// <summary>
        /// deflate compress
        /// </summary>
        Compressor compressor;

        /// <summary>
        /// deflate decompress
        /// </summary>
        Decompressor decompressor;

        List<DnsRecord> srvRecords;


        string proxyUser;
        string proxyPass;
        ProxyType proxyType;
        string proxyHostname;
        private int proxyPort = 1080;

        internal int defaultPort = 5222;

        private Transport transport;

        private XmppStreamParser xmppStreamParser;

        private bool loggedIn;
        private bool streamActive;

        private string domain;
        private string hostname;
        private bool oldStyleSsl;

        private Uri uri;
        private string password;

        private Dispatcher dispatcher;
        private bool autoInvoke = true;
        private bool compressed;

        Matrix.License.LicenseManager licenseManager = new Matrix.License.LicenseManager();
        #endregion

        #region << Custom Events >>
        /// <summary>
        /// Handles the OnError event of the xmppStreamParser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Matrix.ExceptionEventArgs"/> instance containing the event data.</param>
        protected virtual void XmppStreamParser_OnError(object sender, ExceptionEventArgs e)
        {
            RaiseError(this, e);
        }

        /// <summary>
        /// Handles the OnStreamError event of the xmppStreamParser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Matrix.ExceptionEventArgs"/> instance containing the event data.</param>
        protected virtual void XmppStreamParser_OnStreamError(object sender, ExceptionEventArgs e)
        {
            FireOnXmlError(e);
            // The sessionClosed flag keeps cleanup from running twice when a parser error and a
            // socket disconnect both report the same close.
            if (!sessionClosed)
                CleanupSession();
        }

        /// <summary>
        /// Handles the OnStreamEnd event of the xmppStreamParser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void XmppStreamParser_OnStreamEnd(object sender, EventArgs e)
        {
            if (OnReceiveXml != null && incomingStreamHeader != null)
            {
                InvokeWithEventArgs(OnReceiveXml, this, new TextEventArgs(incomingStreamHeader.EndTag()));
            }
            // The server closed its stream, so the closing tag is sent back before the session is
            // cleaned up.
            SendEndStream();

            if (!sessionClosed)
                CleanupSession();
        }

        /// <summary>
        /// Handles the OnStreamElement event of the xmppStreamParser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Matrix.StanzaEventArgs"/> instance containing the event data.</param>
        protected virtual void XmppStreamParser_OnStreamElement(object sender, StanzaEventArgs e)
        {
            if (OnReceiveXml != null)
            {
                InvokeHandler(OnReceiveXml, new object[] { this, new TextEventArgs(e.Stanza.ToString()) });
            }

            // Stream Management count incoming stanzas
            IncomingStanza(e.Stanza);

            if (e.Stanza is Enabled)
            {
                var enabled = e.Stanza as Enabled;
                streamManagementResume = enabled.Resume;
                streamManagementId = enabled.Id;
                // Enabling Stream Management restarts the incoming count at zero, so later answers
                // count from this point.
                handledStanzaCount = 0;
                streamManagementEnabled = true;

                if (OnStreamManagement != null)
                    InvokeHandler(OnStreamManagement, new object[] { this, new EventArgs() });
            }
            else if (e.Stanza is Answer)
            {
                Answer ack = e.Stanza as Answer;
                int ackNumber = ack.LastHandledStanza;

                // Each ack answer consumes one queued sequence number; one the server sends on its
                // own may find none queued. Senders enqueue under seqLock, so this takes it too.
                lock (seqLock)
                    if (seqQueue.Count > 0)
                        seqQueue.Dequeue();

                lock (requestAckList)
                {
                    if (requestAckList.Count > 0)
                    {
                        // Only a callback whose sequence number equals the server's last-handled
                        // count is fired and removed. Pending entries with other numbers stay in
                        // the list.
                        var pending = requestAckList.FirstOrDefault(p => p.Seq == ackNumber);
                        if (pending != null)
                        {
                            var ackArgs = new AckEventArgs();
                            ackArgs.SetHandledSequenceNumber(ackNumber);
                            ackArgs.State = pending.State;
                            // The callback runs on the parser's thread while requestAckList is
                            // locked, not through the dispatcher.
                            pending.AckHandler(this, ackArgs);
                            requestAckList.Remove(pending);
                        }
                    }
                }
            }
            else if (e.Stanza is Request)
            {
                // A request from the server is answered at once with the number of incoming
                // stanzas handled so far.
                Send(new Answer { LastHandledStanza = handledStanzaCount });
            }
        }

        /// <summary>
        /// Handles the OnStreamStart event of the xmppStreamParser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Matrix.StanzaEventArgs"/> instance containing the event data.</param>
        protected virtual void XmppStreamParser_OnStreamStart(object sender, StanzaEventArgs e)
        {
            var el = e.Stanza;

            if (OnReceiveXml != null)
            {
                InvokeHandler(OnReceiveXml, new object[] { this, new TextEventArgs(el.StartTag()) });
            }

            if (el is Stream)
                incomingStreamHeader = el as Stream;
        }
        #endregion

        #region << Protected methods >>
        /// <summary>
        /// Calls all invokers for <see cref="OnStreamError"/>.
        /// </summary>
        /// <param name="error">The <see cref="Matrix.Xmpp.Stream.Error"/>.</param>
        protected void FireOnStreamError(Matrix.Xmpp.Stream.Error error)
        {
            FireOnStreamError(new StreamErrorEventArgs(error));
        }


        /// <summary>
        /// Raises the <see cref="E:OnStreamError"/> event.
        /// </summary>
        /// <param name="ex">The <see cref="StreamErrorEventArgs"/> instance containing the event data.</param>
        protected void FireOnStreamError(StreamErrorEventArgs ex)
        {
            if (OnStreamError != null)
            {
                InvokeHandler(OnStreamError, new object[] { this, ex });
            }
        }

        /// <summary>
        /// <see cref="OnXmlError"></see>.
        /// </summary>
        /// <param name="e"></param>
        protected void FireOnXmlError(ExceptionEventArgs e)
        {
            if (OnXmlError != null)
            {
                InvokeHandler(OnXmlError, new object[] { this, e });
            }
        }

        /// <summary>
        /// <see cref="OnXmlError"></see>.
        /// </summary>
        /// <param name="ex"></param>
        protected void FireOnXmlError(Exception ex)
        {
            FireOnXmlError(new ExceptionEventArgs(ex));
        }

        /// <summary>
        /// Raise the OnError event.
        /// </summary>
        internal void RaiseError(object sender, ExceptionEventArgs e)
        {
            if (OnError != null)
            {
                InvokeWithEventArgs(OnError, sender, e);
            }
        }

        /// <summary>
        /// <see cref="OnError"></see>.
        /// </summary>
        internal void RaiseErrorException(object sender, Exception ex)
        {
            if (OnError != null)
            {
                InvokeWithEventArgs(OnError, sender, new ExceptionEventArgs(ex));
            }
        }

        /// <summary>
        /// <see cref="OnError"></see>.
        /// </summary>
        /// <param name="ex"></param>
        protected void FireOnError(Exception ex)
        {
            RaiseErrorException(this, ex);
        }

        /// <summary>
        /// Calls all invokers for <see cref="OnLogin"></see>.
        /// </summary>
        protected void FireOnLogin(object sender)
        {
            SetLoggedIn(true);

            if (OnLogin != null)
            {
                InvokeWithEventArgs(OnLogin, sender, new EventArgs());
            }
        }

        /// <summary>
        /// Calls all invokers for <see cref="OnLogin"></see>.
        /// </summary>
        protected void FireOnLogin()
        {
            FireOnLogin(this);
        }

        /// <summary>
        /// Calls all invokes for <see cref="OnClose"></see>.
        /// </summary>
        protected void FireOnClose()
        {
            if (OnClose != null)
            {
                InvokeWithEventArgs(OnClose, this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="E:OnAuthError"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Matrix.Xmpp.Sasl.SaslEventArgs"/> instance containing the event data.</param>
        internal void RaiseAuthError(object sender, SaslEventArgs e)
        {
            if (OnAuthError != null)
            {
                InvokeWithEventArgs(OnAuthError, sender, e);
            }
        }

        /// <summary>
        /// <see cref="OnAuthError"></see>.
        /// </summary>
        protected void FireOnAuthError(SaslEventArgs e)
        {
            RaiseAuthError(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:OnStanzaSent"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Matrix.StanzaSentEventArgs"/> instance containing the event data.</param>
        internal void RaiseStanzaSent(object sender, StanzaSentEventArgs e)
        {
            if (OnStanzaSent != null)
            {
                InvokeWithEventArgs(OnStanzaSent, sender, e);
            }
        }

        #endregion

        #region << Auto Invokation >>

		/// <summary>
		/// Gets or sets the dispatcher which will be used for all invokes.
		/// </summary>
		/// <value>The dispatcher.</value>
        [Description("This control will be used for all invokes")]
        public Dispatcher Dispatcher 
        { 
            get { return dispatcher; } 
            set { dispatcher = value; } 
        }

        /// <summary>
        /// If set to true events are invoked on the <see cref="Dispatcher"/> if neccessary. Default is true.
        /// </summary>
        /// <value><c>true</c> if [automatic invoke]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        public bool AutoInvoke
        {
            get { return autoInvoke; }
            set { autoInvoke = value; }
        }


		internal void InvokeHandler(Delegate delegateObj, object[] args)
		{

			// Handlers are queued with BeginInvoke only from a thread outside the dispatcher. This
			// makes them run asynchronously, after the calling code continues.
			if (AutoInvoke && Dispatcher != null && !Dispatcher.CheckAccess())
			{
                Dispatcher.BeginInvoke(delegateObj, args);
			}
			else
			{
				delegateObj.DynamicInvoke(args);
			}
		}

        /// <summary>
        /// Helper method to invoke on GUI thread
        /// </summary>
        /// <param name="action">The action which will be called.</param>
        internal void InvokeAction(Action action)
        {
            if (AutoInvoke && Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

		/// <summary>
		/// Invokes the method of delegate object.
		/// </summary>
		/// <param name="delegateObj">The deleagte to the invoke method.</param>
		/// <param name="single">The single parameter to pass</param>
		internal void InvokeWithArgument(Delegate delegateObj, object single)
		{
			Object[] args = {single};
			InvokeHandler(delegateObj, args);
		}

		/// <summary>
		/// Invokes the method of delegate object with two parameters.
		/// </summary>
		/// <param name="delegateObj">The delegate object to invoke.</param>
		/// <param name="first">The first parameter to pass.</param>
		/// <param name="second">The second parameter to pass.</param>
		internal void InvokeWithArguments(Delegate delegateObj, object first, object second)
		{
			Object[] args = {first, second};
			InvokeHandler(delegateObj, args);
		}

		/// <summary>
		/// Invokes method of delegate object (eventArgs will be passed).
		/// </summary>
		/// <param name="delegateObj">The delegate object to invoke.</param>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"></see> to pass in Invoke method.</param>
		internal void InvokeWithEventArgs(Delegate delegateObj, object sender, EventArgs e)
		{
			Object[] args = {sender, e};
			InvokeHandler(delegateObj, args);
		}
		#endregion

        #region << Compression >>

        internal void SetCompressed(bool bVal)
        {
            compressed = bVal;
        }

        public bool Compressed
        {
            get { return compressed; }
        }

        /// <summary>
        /// New compressor and decompressor instances start an empty compression context, and
        /// compression is switched on at once.
        /// </summary>
        internal void ResetCompression()
        {
            // init compression
            decompressor = new Decompressor();
            compressor = new Compressor(-1, false);
            SetCompressed(true);
        }

        internal byte[] CompressBytes(byte[] rawBytes)
        {
            // Compress the buffer
            compressor.SetInput(rawBytes);
            // Every buffer is flushed, so each send arrives whole and the peer can
            // inflate it at once.
            compressor.SetFlushRequested();

            // Write each output buffer
            byte[] readBuffer;
            int nRead;
            var outStream = new MemoryStream();

            // The loop reads in 4096-byte chunks until Deflate returns 0, so output of any size is
            // collected.
            do
            {
                readBuffer = new byte[4096];
                nRead = compressor.Deflate(readBuffer);
                if (nRead > 0)
                    outStream.Write(readBuffer, 0, nRead);
            }
            while (nRead > 0);

            return outStream.ToArray();
        }

        internal byte[] DecompressBytes(byte[] rawBytes, int length)
        {
            decompressor.SetInput(rawBytes, 0, length);

            int numRead;
            var outStream = new MemoryStream();

            // Inflates until no more output comes. Input that is left over stays buffered in the
            // decompressor for the next receive.
            do
            {
                var readBuffer = new byte[4096];
                numRead = decompressor.Inflate(readBuffer);
                if (numRead > 0)
                    outStream.Write(readBuffer, 0, numRead);
            }
            while (numRead > 0);

            return outStream.ToArray();
        }

        #endregion

        #region << Stream >>

        private void SendEndStream()
        {
            // The end tag is sent at most once per session, and only after a start tag was sent.
            // CleanupSession resets both flags.
            if (endStreamSent || !startStreamSent)
                return;
            endStreamSent = true;

            if (outgoingStreamHeader != null)
            {
                SendText(outgoingStreamHeader.EndTag());
            }
            
        }

        /// <summary>
        /// Sends the stream header.
        /// </summary>
        protected void SendStreamHeader()
        {
            // A header set earlier, for example by a subclass, is kept. The default header is
            // built only when none exists, and it is addressed to XmppDomain.
            if (outgoingStreamHeader == null)
            {
                if (streamType == StreamType.Component)
                    outgoingStreamHeader = new Matrix.Xmpp.Component.Stream();
                else
                    outgoingStreamHeader = new Matrix.Xmpp.Client.Stream();

                outgoingStreamHeader.To = new Jid(XmppDomain);
                outgoingStreamHeader.Version = "1.0";
            }


            startStreamSent = true;

            // Over BOSH the stream is not marked active here. Over a socket it is marked active
            // before the header goes out, or the server's answer can find it inactive.
            if (Transport == Transport.Socket)
            {
                SetStreamActive(true);
            }

            SendText(outgoingStreamHeader.StartTag());
        }
        #endregion

        #region << Properties >>

        #region << Proxy >>
        /// <summary>
        /// Only used when <see cref="ProxyType"/> is set to a type other than <see cref="Matrix.Net.Proxy.ProxyType.none"/>.
        /// </summary>
        /// <value>The proxy user.</value>
        [Category("Proxy")]
        public string ProxyUser
        {
            get { return proxyUser; }
            set { proxyUser = value; }
        }


        /// <summary>
        /// Only used when <see cref="ProxyType"/> is set to a type other than <see cref="Matrix.Net.Proxy.ProxyType.none"/>.
        /// </summary>
        /// <value>The proxy pass.</value>
        [Category("Proxy")]
        public string ProxyPass
        {
            get { return proxyPass; }
            set { proxyPass = value; }
        }

        /// <summary>
        /// In case the connection to the XmppHostname or Port must go through a proxy this property 
        /// sets the type of proxy. 
        /// </summary>
        /// <value>The type of the proxy.</value>
        [Category("Proxy")]
        public ProxyType ProxyType
        {
            get { return proxyType; }
            set { proxyType = value; }
        }

        /// <summary>
        /// Only used when <see cref="ProxyType"/> is set to a type other than <see cref="Matrix.Net.Proxy.ProxyType.none"/>.
        /// </summary>
        /// <value>The proxy hostname.</value>
        [Category("Proxy")]
        public string ProxyHostname
        {
            get { return proxyHostname; }
            set { proxyHostname = value; }
        }


        /// <summary>
        /// Gets or sets the proxy port.
        /// </summary>
        /// <value>The proxy port. Default is 1080.</value>
        [Category("Proxy")]
        public int ProxyPort
        {
            get { return proxyPort; }
            set { proxyPort = value; }
        }
        #endregion

        internal bool IsLoggedIn()
        {
            return loggedIn;
        }

        internal void SetLoggedIn(bool bVal)
        {
            loggedIn = bVal;
        }

		/// <summary>
		/// Gets a value indicating whether the stream is active.
		/// </summary>
		/// <value><c>true</c> if [stream active]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool StreamActive
        {
            get { return streamActive; }
        }


        internal void SetStreamActive(bool bVal)
        {
            streamActive = bVal;
        }

        internal XmppStreamParser GetParser()
        {
            return xmppStreamParser;
        }

        /// <summary>
        /// Gets or sets the domainname where the communication should be held with.
        /// </summary>
        /// <value>The XMPP domainname.</value>
        /// <example>When connecting to a C2S connection: exampleDomainname is 'myjabber.net'</example>
        [Category("Network")]
        [DefaultValue(null)]
        public string XmppDomain
        {
            get { return domain; }
            set { domain = value; }
        }

        /// <summary>
        /// Gets or sets the hostname where to connect to. If this is not set then the hostname of the
        /// XMPP domainname will be used.
        /// </summary>
        /// <value>The hostname.</value>
        [Category("Network")]
        public string Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }


		/// <summary>
		/// Gets or sets the XMPP port.
		/// </summary>
		/// <value>The XMPP port. Default is 5222 for normal XMPP streams.</value>
		[Category("Network")]
        public virtual int Port
        {
            get { return defaultPort; }
            set { defaultPort = value; }
        }

        /// <summary>
        /// <b>Experimental</b>. Gets or sets a value indicating whether [old style SSL]. Default is false.
        /// </summary>
        /// <value><c>true</c> if [old style SSL]; otherwise, <c>false</c>.</value>
        [Category("Network")]
        [DefaultValue(false)]
        public bool OldStyleSsl
        {
            get { return oldStyleSsl; }
            set { oldStyleSsl = value; }
        }

        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        /// <value>The URI.</value>
        [Category("Network")]
        public Uri Uri
        {
            get { return uri; }
            set { uri = value; }
        }


		/// <summary>
		/// Gets or sets the XMPP transport.
		/// </summary>
		/// <value>The XMPP transport. Default is Socket.</value>
		[Category("Network")]
        public virtual Transport Transport
		{
            set
            {
                // Setting the same transport again keeps the current socket and its handlers.
                if (value == transport)
                    return;

                transport = value;

                // remove event handler
                transportSocket.OnConnect -= new EventHandler<EventArgs>(OnSocketConnect);

                transportSocket.OnDisconnect -= new EventHandler<EventArgs>(OnSocketDisconnect);
                transportSocket.OnSend -= new EventHandler<SocketEventArgs>(OnSocketSend);
                transportSocket.OnSent -= new EventHandler<SocketEventArgs>(OnSocketSent);
                transportSocket.OnReceive -= new EventHandler<SocketEventArgs>(OnSocketReceive);
                transportSocket.OnError -= new EventHandler<ExceptionEventArgs>(OnSocketError);
                transportSocket.OnValidateCertificate -= new RemoteCertificateValidationCallback(OnSocketValidateCertificate);


                // destroy the socket
                transportSocket = null;

                // creaz a new instance
                if (transport == Transport.Socket)
                {
                    transportSocket = new ClientSocket();
                }
                else
                {
                    transportSocket = new BoshSocket(this);
                }

                // add event handler
                transportSocket.OnConnect += new EventHandler<EventArgs>(OnSocketConnect);

                transportSocket.OnDisconnect += new EventHandler<EventArgs>(OnSocketDisconnect);
                transportSocket.OnSend += new EventHandler<SocketEventArgs>(OnSocketSend);
                transportSocket.OnSent += new EventHandler<SocketEventArgs>(OnSocketSent);
                transportSocket.OnReceive += new EventHandler<SocketEventArgs>(OnSocketReceive);
                transportSocket.OnError += new EventHandler<ExceptionEventArgs>(OnSocketError);
                transportSocket.OnValidateCertificate += new RemoteCertificateValidationCallback(OnSocketValidateCertificate);
            }
            get { return transport; }
		}


        private bool resolveSrvRecords = true;

        /// <summary>
        /// Enable/disable SRV record resolution. Default is true.
        /// </summary>
        /// <value><c>true</c> if [resolve SRV records]; otherwise, <c>false</c>.</value>
        [Category("Network")]
        public bool ResolveSrvRecords
        {
            get { return resolveSrvRecords; }
            set { resolveSrvRecords = value; }
        }

        private int keepAliveInterval = 120;

		/// <summary>
		/// Gets/sets the KeepAliveInterval to be used. This will send a whitespace character over the XMPP stream. Use -1
		/// to disable sending keep-alive data. Default is 120 seconds (2 minutes).
		/// </summary>
		/// <value>The keep alive interval.</value>
        [Category("Network")]
        [DefaultValue(120)]
        public int KeepAliveInterval
        {
            set
            {
                // Valid values are 5 to 600 seconds, or -1 to turn keep-alives off. Any other
                // value throws.
                if (value < 5 || value > 600)
                {
                    if (value != -1)
                        throw new ArgumentOutOfRangeException("KeepAlive Interval");
                }

                keepAliveInterval = value;
            }
            get { return keepAliveInterval; }
        }

		/// <summary>
		/// Gets or sets the XMPP Password to use for authentication.
		/// </summary>
		/// <value>The Password.</value>
        [PasswordPropertyText(true)]
        [DefaultValue(null)]
        public string Password
        {
            set {password = value;}
            get { return password; }
        }


        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [Browsable(false)]
        public string Id
        {
            get
            {
                if (incomingStreamHeader != null)
                    return incomingStreamHeader.Id;
                return null;
            }
        }

        /// <summary>
        /// Gets the version of the incoming stream.
        /// </summary>
        /// <value>The version.</value>
        [Browsable(false)]
        public string Version
        {
            get 
            { 
                if (incomingStreamHeader != null)
                    return incomingStreamHeader.Version;
                return null; 
            }
        }

        #endregion

		#region << Methods handling Socket events >>
        internal virtual void OnSocketReceive(object sender, SocketEventArgs e)
		{
            // Received bytes are inflated before parsing only while compression is on. Otherwise
            // the raw buffer goes straight to the parser, limited to e.Length.
            if (Compressed)
            {
                var data = DecompressBytes(e.Data, e.Length);
				GetParser().Write(data, 0, data.Length);
            }
            else
				GetParser().Write(e.Data, 0, e.Length);
		}

        internal virtual void OnSocketSend(object sender, SocketEventArgs e)
        {
        }

        internal virtual void OnSocketSent(object sender, SocketEventArgs e)
        {
            RaiseStanzaSent(this, new StanzaSentEventArgs(e.Id));
        }

        internal virtual void OnSocketSending(object sender, SocketEventArgs e)
        {
        }

        internal virtual void OnSocketDisconnect(object sender, EventArgs e)
        {
            if (!sessionClosed)
                CleanupSession();
        }

        internal virtual void OnSocketConnect(object sender, EventArgs e)
        {

            // The keep-alive timer starts before the stream header is sent.
            StartKeepAlives();

            SendStreamHeader();
        }
		#endregion

		#region OnError

		
        /// <summary>
        /// Routes any errors (such as socket errors) through to the Connection via the OnError event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Matrix.ExceptionEventArgs"/> instance containing the event data.</param>
        internal virtual void OnSocketError(object sender, ExceptionEventArgs e)
        {
            // try next SRV record
            if (e.Exception is SocketConnectException && srvRecords != null && srvRecords.Count > 0)
            {

                // A failed connect moves on to the next SRV target instead of reporting an error.
                // OnError is raised only after the records are used up or the error is of another
                // kind.
                SrvRecord s = PickSrvRecord(srvRecords);

                transportSocket.Hostname = s.GetName();
                transportSocket.Port = s.GetPort();
                transportSocket.Connect();

                // The return skips both the OnError event and Close, so a failed attempt that
                // still has a retry stays silent.
                return;

            }
            
            if (OnError != null)
            {
                InvokeWithEventArgs(OnError, this, e);
            }

            // TLS errors do not close the stream here. Any other error ends it through Close.
            if (!(e.Exception is TlsException))
                Close();
        }
		#endregion

		#region OnValidateCertificate

        internal virtual bool OnSocketValidateCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            if (OnValidateCertificate != null)
            {
                var e = new CertificateEventArgs(cert, chain, errors);
                // A subscriber decides alone through AcceptCertificate. Without one, only a
                // certificate with no policy errors is accepted.
                OnValidateCertificate(this, e);
                return e.AcceptCertificate;
            }
            return errors == SslPolicyErrors.None;
        }
		#endregion

		#region << Cleanup >>
		/// <summary>
		/// Cleans up the session.
		/// Here are all recources being disposed.
		/// </summary>
		protected virtual void CleanupSession()
		{
		    DestroyKeepAliveTimer();
            srvRecords = null;
            sessionClosed = true;
			
            SetCompressed(false);
            endStreamSent = false;
            startStreamSent = false;

            SetLoggedIn(false);

            incomingStreamHeader    = null;
			outgoingStreamHeader    = null;

            decompressor            = null;
            compressor              = null;

            GetParser().Reset();
            
			// The socket is disconnected only when it is still connected, so cleanup that starts
			// from a disconnect does not disconnect again.
			if (transportSocket.Connected)
                transportSocket.Disconnect();

            requestAckList.Clear();

            // In prebind mode the stream becomes inactive without raising OnClose.
            if (prebind && StreamActive)
                SetStreamActive(false);

            // Fire this only if not prebound
            if (!prebind && StreamActive)
            {
                SetStreamActive(false);
                FireOnClose();
            }
		}

        public virtual void Close()
        {
            SendEndStream();
        }

		/// <summary>
		/// Opens the stream.
		/// <seealso cref="CleanupSession"/>
		/// </summary>
		/// <exception cref="PropertyNotSetException">
		/// Is thrown if <see cref="XmppDomain"></see> is not set correctly.
		/// </exception>
		public virtual void Open()
		{
			if (StreamActive)
			{
                // Open is refused while a stream is active. The error is reported through OnError
                // and nothing is thrown.
                FireOnError(new Exception(EnumNameConverter.GetEnumStringValue(FileTransferErrorCode.StreamState)));
				return;
			}

            // Without a domain, neither the stream header nor the SRV name can be built. This is
            // reported through OnError, not thrown, even though the doc comment says it is thrown.
            if (string.IsNullOrEmpty(XmppDomain))
			{
                FireOnError(new PropertyNotSetException("XMPP Domain"));
				return;
			}

            SetAutoDispatcher();

			sessionClosed			= false;

            if (Transport == Transport.Bosh)
                startStreamSent = false;

            // An SRV lookup happens only for client streams over a socket. On success it
            // overwrites the Hostname and Port properties.
            if (streamType == StreamType.Client && Transport == Transport.Socket && ResolveSrvRecords)
                DoSrvLookup();

            // Host and port are both taken after the SRV lookup, so a record found there is used
            // on this Open.
            transportSocket.Port = Port;

            // An empty hostname falls back to the XMPP domain.
            transportSocket.Hostname = !string.IsNullOrEmpty(Hostname) ? Hostname : XmppDomain;

            // Proxy and old-style SSL settings apply only to the socket transport. BOSH does not
            // use them.
            var socket = transportSocket as ClientSocket;
            if (socket != null)
            {
                socket.ProxyType = ProxyType;
                socket.ProxyHostname = ProxyHostname;
                socket.ProxyPort = ProxyPort;

                socket.ProxyUser = ProxyUser;
                socket.ProxyPass = ProxyPass;

                socket.OldStyleSsl = OldStyleSsl;
            }
            
            transportSocket.XmppDomain = XmppDomain;

            licenseManager.EnsureLicensed();
		    transportSocket.Connect();
            
		}

        internal void SendText(string text)
        {
            if (OnSendXml != null)
            {
                InvokeWithEventArgs(OnSendXml, this, new TextEventArgs(text));
            }

            // Under seqLock as in SendElement, so keep-alives from the timer's thread do not
            // interleave with other sends in the shared compressor or socket.
            lock (seqLock)
                XmppSend(text);
        }

        // counts outgoing stanzas
        private bool OutgoingStanza(XmppXElement xmppXElement)
        {
            // The count starts when enable is sent, as the server's does when it reads it.
            if (!streamManagementEnabled && !streamManagementPending)
                return false;

            if (xmppXElement is Xmpp.Base.Presence || xmppXElement is Xmpp.Base.Message || xmppXElement is Xmpp.Base.Iq)
            {
                // The counter wraps from int.MaxValue to 0 instead of overflowing into negative
                // numbers.
                if (outgoingStanzaCount != int.MaxValue)
                    outgoingStanzaCount++;
                else
                    outgoingStanzaCount = 0;

                return true;
            }
            return false;
        }

        // counts handled incoming stanzas
        private void IncomingStanza(XmppXElement xmppXElement)
        {
            if (!streamManagementEnabled)
                return;

            if (xmppXElement is Xmpp.Base.Presence || xmppXElement is Xmpp.Base.Message || xmppXElement is Xmpp.Base.Iq)
            {
                // Wraps to 0 at int.MaxValue, the same way as the outgoing counter.
                if (handledStanzaCount != int.MaxValue)
                    handledStanzaCount++;
                else
                    handledStanzaCount = 0;
            }
        }

	    public virtual string Send(XmppXElement el)
		{
			return SendElement(el, false, null, null);
		}

        public virtual void SendAndAck(XmppXElement el)
        {
            SendElement(el, true, null, null);
        }

        public void SendAndAck(XmppXElement el, EventHandler<AckEventArgs> cb)
        {
            SendElement(el, true, cb, null);
        }

        public void SendAndAck(XmppXElement el, EventHandler<AckEventArgs> cb, object state)
        {
            SendElement(el, true, cb, state);
        }

        internal string SendElement(XmppXElement xmppXElement, bool ack, EventHandler<AckEventArgs> eventHandlerAck, object state)
		{
			string retValue = null;
		    // Sending, counting and queueing happen under one lock, so the sequence numbers match
		    // the order on the wire across threads.
		    lock(seqLock)
		    {
                if (OnSendXml != null)
                {
                    InvokeWithEventArgs(OnSendXml, this, new TextEventArgs(xmppXElement.ToString()));
                }

                if (outgoingStreamHeader != null)
                {
                    // special handling for BOSH
                    if (transportSocket is BoshSocket)
                    {
                        // A BOSH transport takes the element itself and does its own wrapping.
                        // Socket transports get the serialised text.
                        retValue = XmppSend(xmppXElement);
                    }
                    else if (xmppXElement is Xmpp.Base.Iq || xmppXElement is Xmpp.Base.Message || xmppXElement is Xmpp.Base.Presence)
                    {
                        retValue = XmppSend(XmppXElement.NormalizeXml(xmppXElement.ToString(false)));
                    }
                    else
                    {
                        retValue = XmppSend(xmppXElement.ToString(false));
                    }

                }
                else
                {
                    // only to catch <comp> tag in older spec versions where we don't have out stream header
                    if (transportSocket is BoshSocket)
                    {
                        retValue = XmppSend(xmppXElement);
                    }
                    else
                    {
                        retValue = XmppSend(xmppXElement.ToString(false));
                    }
                }

                // reset the keep alive timer: no whitespace is sent while traffic flows
                if (keepAliveInterval > 0 && keepAliveTimer != null)
                    keepAliveTimer.Change(keepAliveInterval * 1000, keepAliveInterval * 1000);

                // Only presence, message and iq stanzas count, and only once Stream Management is
                // requested. Nonzas such as Request and Answer do not raise the count.
                bool addedToQueue = OutgoingStanza(xmppXElement);

                if (addedToQueue)
                {
                    if (ack && streamManagementEnabled)
                    {
                        // The number queued is the count that includes this stanza. For example,
                        // the third counted stanza is queued as 3, and an answer reporting 3
                        // confirms it.
                        seqQueue.Enqueue(outgoingStanzaCount);

                        // This nested Send re-enters SendElement on the same thread. C# locks are
                        // reentrant, so seqLock does not deadlock. The request's id replaces the
                        // return value of the stanza itself.
                        retValue = Send(new Request());

                        // request ack
                        if (eventHandlerAck != null)
                        {
                            lock (requestAckList)
                                requestAckList.Add(new PendingAck { Seq = outgoingStanzaCount, AckHandler = eventHandlerAck, State = state});
                        }
                    }

                }
                
            }
            return retValue;
		}


        /// <summary>
        /// Sends the XmppSend buffer to the socket
        /// </summary>
        /// <param name="streamElement"></param>
        private string XmppSend(string streamElement)
        {
            // Once compression is on, all later text goes through the one shared deflater, so the
            // order of calls must match the order of bytes on the wire.
            if (Compressed)
            {
                byte[] compressedBytes = CompressBytes(Encoding.UTF8.GetBytes(streamElement));
                return transportSocket.Send(compressedBytes);
            }
            return transportSocket.Send(Encoding.UTF8.GetBytes(streamElement));
        }

        private string XmppSend(XmppXElement el)
        {
            return transportSocket.Send(el);
        }

        internal void ForwardWebRequest(object sender, WebRequestEventArgs e)
        {
            if (OnCreateWebRequest != null)
            {
                OnCreateWebRequest(sender, e);
            }

            // Each new BOSH web request pushes back the keep-alive timer.
            if (keepAliveInterval > 0 && keepAliveTimer != null)
                keepAliveTimer.Change(keepAliveInterval * 1000, keepAliveInterval * 1000);
        }

        internal void ForwardBoshSessionRequest(object sender, BoshSessionRequestEventArgs e)
        {
            if (OnCreateBoshSession != null)
            {
                OnCreateBoshSession(sender, e);
            }
        }

        #endregion

        #region << Private methods >>
        private void SetAutoDispatcher()
        {
            try
            {
                // No dispatcher is captured when AutoInvoke is off or a dispatcher was set
                // explicitly.
                if (!AutoInvoke)
                    return;

                // is dispatcher already set?
                if ((null != Dispatcher))
                    return;

                // is windowsforms or wpf app?
                if (System.Windows.Forms.Application.OpenForms.Count == 0)
                {
                    // With no open Windows Forms form, a WPF application with at least one window
                    // is required. Otherwise no dispatcher is chosen and events run on the calling
                    // thread.
                    if (!HasWpfWindows())
                        return;
                }

                // The dispatcher of the thread that calls Open is captured, so Open should be
                // called from the user-interface thread.
                Dispatcher = Dispatcher.CurrentDispatcher;
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Kept apart from SetAutoDispatcher so that a runtime without WPF fails inside its try.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool HasWpfWindows()
        {
            if (System.Windows.Application.Current == null)
                return false;
            if (System.Windows.Application.Current.Windows.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Looks up the SRV records of the XMPP domain.
        /// </summary>
        private void DoSrvLookup()
        {
            try
            {
                DnsResolver resolver = new DnsResolver("_xmpp-client._tcp." + XmppDomain);
                srvRecords = resolver.QueryRecords(DnsRecordType.Srv);
                // When lookup fails or finds nothing, the configured Hostname and Port stay as
                // they are.
                if (srvRecords.Count > 0)
                {
                    SrvRecord srv = PickSrvRecord(srvRecords);
                    Hostname = srv.GetName();
                    Port = srv.GetPort();
                }
            }
            catch (Exception)
            {
            }
        }

        internal SrvRecord PickSrvRecord(List<DnsRecord> records)
        {
            SrvRecord retValue;

            // Only SRV records take part; other record types in the list are ignored. Sorting
            // ascending puts the lowest priority value, the preferred one, first.
            List<SrvRecord> sortedSrvs = (from el in records.OfType<SrvRecord>()
                                               orderby el.GetPriority() ascending
                                               select el).ToList();

            // get only the SRV records with the minimum priority value (this finest) from sortedsrvs list
            IEnumerable<SrvRecord> tempSrvs = from s in sortedSrvs
                                         where s.GetPriority() == sortedSrvs.Min(z => z.GetPriority())
                                         select s;


            // there is more than one entry so we select then one based on weight value if weight value is other than 0
            int n = tempSrvs.Count();
            // With several records at the lowest priority, one is chosen at random, weighted by
            // each record's weight. Example: weights 10, 30 and 60 give a sum of 100; r from 1 to
            // 100 picks the first record for 1-10, the second for 11-40 and the third for 41-100.
            if (n > 1)
            {
                // The sum of all weights
                int sum = tempSrvs.Sum(s => s.GetWeight());

                // select a record if sum is = 0
                if (sum == 0)
                {
                    // When every weight is zero, each candidate is equally likely. Next(0, n)
                    // returns 0 to n-1, which matches ElementAt's index range.
                    var rnd = new Random();
                    int r = rnd.Next(0, n);
                    retValue = tempSrvs.ElementAt(r);
                }
                else
                {
                    var rnd = new Random();
                    // The upper bound of Next is exclusive, so r runs from 1 to sum inclusive.
                    // Each record owns the range (running total before it, running total after
                    // it], so a record with weight 0 is never picked while others have weight.
                    int r = rnd.Next(1, sum + 1);

                    int currentWeightValue = 0;
                    // The lambda keeps a running total as First walks the records in order. It
                    // must be evaluated only once, so no other query may enumerate this filter
                    // with it.
                    retValue = tempSrvs.First(s =>
                    {
                        currentWeightValue += s.GetWeight();
                        return r > currentWeightValue - s.GetWeight() && r <= currentWeightValue;
                    });
                }

            }
            else
                retValue = tempSrvs.First();

            // The chosen record is removed from the caller's list, so the next connect failure in
            // OnSocketError tries a different server. The list shrinks to empty, and then that
            // fallback stops.
            records.Remove(retValue);

            return retValue;
        }


        #endregion

        #region << KeepAliveTimer >>

        private void StartKeepAlives()
        {
            // Prebound sessions never start keep-alives.
            if (prebind)
                return;

            // A value of -1 means no timer is created.
            if (KeepAliveInterval <= 0)
                return;

            // The interval is in seconds and the Timer takes milliseconds. For example, 120 gives
            // 120000.
            int time = keepAliveInterval * 1000;

            // create timer
            TimerCallback timerDelegate = new TimerCallback(SendKeepAlive);
            keepAliveTimer = new Timer(timerDelegate, null, time, time);
        }

        /// <summary>
        /// Destroys the keep alive timer.
        /// </summary>
        protected void DestroyKeepAliveTimer()
        {
            if (keepAliveTimer == null)
                return;

            keepAliveTimer.Dispose();
            keepAliveTimer = null;
        }

        /// <summary>
        /// Sends a whitespace keep alive message.
        /// </summary>
        /// <param name="st">The st.</param>
        private void SendKeepAlive(object st)
        {
            // force keep-alive to be sent
            SendText(" ");
        }
        #endregion
    }

}
