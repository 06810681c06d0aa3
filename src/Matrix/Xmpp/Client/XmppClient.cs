using System;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

using Matrix;
using Matrix.Util;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Bind;
using Matrix.Xmpp.Compression;
using Matrix.Xmpp.StreamManagement;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Ping;
using Matrix.Xmpp.Stream;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Register;
using Matrix.Xmpp.Tls;
using Matrix.Net;

namespace Matrix.Xmpp.Client
{
    [ToolboxItem(true)]
    public class XmppClient : XmppStream
    {
        #region << events >>

        #region << Roster >>
        /// <summary>
        /// Start receiving the contact list (roster).
        /// </summary>             
        [Category("Contact list")]
        public event EventHandler<EventArgs> OnRosterStart;

        /// <summary>
        /// Finished receiving the contact list (roster).
        /// </summary>             
        [Category("Contact list")]
        public event EventHandler<EventArgs> OnRosterEnd;

        /// <summary>
        /// Indicates a roster item.
        /// </summary>
        [Category("Contact list")]
        public event EventHandler<Roster.RosterEventArgs> OnRosterItem;
        #endregion

        #region << Stanzas >>
        /// <summary>
        /// Indicates that a presence stanza has been received.
        /// </summary>
        [Category("XMPP Stanza")]
        public event EventHandler<PresenceEventArgs> OnPresence;

        /// <summary>
        /// Indicates that a message stanza has been received.        
        /// </summary>        
        [Category("XMPP Stanza")]
        public event EventHandler<MessageEventArgs> OnMessage;

        /// <summary>
        /// Indicates that a iq stanza has been received.        
        /// </summary>
        [Category("XMPP Stanza")]
        public event EventHandler<IqEventArgs> OnIq;
        #endregion

        #region << Registration >>
        /// <summary>
        /// Triggered when the clients requests information for an existing account on the server.
        /// Use this event to fill the values of the RegisterIq.
        /// </summary>
        /// <remarks>
        /// This event will only be fired if the <see cref="RegisterNewAccount"/> flag is set to true.
        /// Further, this event is only triggered if the client successfully connects to a server that
        /// supports in-band registration.
        /// </remarks>
        [Category("Registration")]
        public event EventHandler<Register.RegisterEventArgs> OnRegisterInformation;

        /// <summary>
        /// Indicates wether the registration finished successfully.
        /// </summary>
        [Category("Registration")]
        public event EventHandler<EventArgs> OnRegister;

        /// <summary>
        /// Indicates that an account has been removed from the server.
        /// </summary> 
        [Category("Registration")]
        public event EventHandler<EventArgs> OnAccountRemoved;

        /// <summary>
        /// Indicates that a password has been changed.
        /// </summary>
        [Category("Registration")]
        public event EventHandler<EventArgs> OnPasswordChanged;
        #endregion

        #region << XMPP error handling >>
        /// <summary>
        /// Indicates that the registration process was not successful due to server side errors.
        /// </summary>
        [Category("Error handling")]
        public event EventHandler<IqEventArgs> OnRegisterError;
        #endregion

        #region << XMPP >>
        /// <summary>
        /// Indicates that the client successfully bound to a XMPP server.
        /// </summary>
        [Category("XMPP")]
        public event EventHandler<JidEventArgs> OnBind;

        /// <summary>
        /// Fires when the client is about to bind.
        /// </summary>
        [Category("XMPP")]
        public event EventHandler<IqEventArgs> OnBindStart;

        /// <summary>
        /// Indicates if a resource binding failed.
        /// </summary>
        [Category("Error handling")]
        public event EventHandler<IqEventArgs> OnBindError;

        /// <summary>
        /// Fires when a prebound session is ready.
        /// </summary>        
        [Category("XMPP")]
        public event EventHandler<PrebindEventArgs> OnPrebind;
        #endregion

        #region << Error handling >>
        /// <summary>
        /// Indicates that the stream header has been received from the server.
        /// </summary>
        [Category("XMPP")]
        public event EventHandler<StanzaEventArgs> OnStreamHeader;

        /// <summary>
        /// Indicates that the client received the stream features of the server.
        /// </summary>
        [Category("XMPP")]
        public event EventHandler<StanzaEventArgs> OnStreamFeatures;
        #endregion

        #region << Authentication >>
        /// <summary>
        /// Called just before we authenticate this stream.
        /// </summary>
        [Category("Authentication")]
        public event EventHandler<SaslEventArgs> OnBeforeSasl;
        #endregion

        #region << Send/receive >>      

        /// <summary>
        /// Called just before we send the this presence. 
        /// </summary>        
        [Category("Presence")]
        public event EventHandler<PresenceEventArgs> OnBeforeSendPresence;
        #endregion

        #region << Debug >>
        /// <summary>
        /// Fires with a body that is sent.
        /// </summary>
        [Category("Debug")]
        public event EventHandler<BodyEventArgs> OnSendBody;

        /// <summary>
        /// Fires with a body that has been received.
        /// </summary>
        [Category("Debug")]
        public event EventHandler<BodyEventArgs> OnReceiveBody;        
        #endregion        

        #endregion

        internal SessionState sessionState;
        internal Authenticator authenticator;

        #region << Properties >>

        /// <summary>
        /// Gets adn sets the port number of the server the client is connecting to.
        /// </summary>
        [DefaultValue(5222)]        
        public override int Port
        {
            get { return base.Port; }
            set { base.Port = value; }
        }

        /// <summary>
        /// Get or Sets wether we should use compression.
        /// </summary>
        public bool Compression { get; set; }

        /// <summary>
        /// Gets or set wether to use the StartTLS extension. Whether to use it when establishing the connection depends on how
        /// <see cref="TransportType"/> is set.
        /// </summary>
        [DefaultValue(true)]
        public bool StartTls { get; set; }
        

        #region XMPP Address
        /// <summary>
        /// The Username, must be unique on the Server,
        /// e.g: test
        /// </summary>
        [DefaultValue(null)]
        public string Username { get; set; }

        /// <summary>
        /// The resource, distinguishes multiple client instances of the same user on the same system.
        /// </summary>
        [DefaultValue(defaultResource)]
        public string Resource { get; set; }        
        #endregion            

        /// <summary>
        /// The client certificate to use when connecting to services that require the client to authenticate itself
        /// via TLS/SSL.
        /// </summary>
        [DefaultValue(null)]
        public X509Certificate2 ClientCertificate
        {
            get { return clientCert; }
            set { clientCert = value; }
        }
        private X509Certificate2 clientCert = null;

        internal string GetSsoToken()
        {
            return ssoToken;
        }

        internal void SetSsoToken(string token)
        {
            ssoToken = token;
        }

        internal string GetSsoSecret()
        {
            return ssoSecret;
        }

        internal void SetSsoSecret(string secret)
        {
            ssoSecret = secret;
        }

        /// <summary>
        /// Gets or sets trying to use single sign on for authentication.
        /// The default is false.
        /// </summary>
        [DefaultValue(false)]
        public bool UseSso
        {
            get { return useSso; }
            set { useSso = value; }
        }
        private bool useSso = false;

        /// <summary>
        /// Gets or sets an preferred SaslMechanism to use for single sign on.
        /// </summary>
        [DefaultValue(default(SaslMechanism))]
        public SaslMechanism PreferredSsoSaslMechanism
        {
            get { return preferredSsoSaslMechanism; }
            set { preferredSsoSaslMechanism = value; }
        }
        private SaslMechanism preferredSsoSaslMechanism;



        private readonly IqFilter iqFilter = null;
        /// <summary>
        /// IqFilter checks for incoming Iq before they reach the OnIq event,
        /// it can also store the Iq's id and callback function which gets called from the
        /// iqFilter if an Iq with the same id is received.
        /// </summary>
        [Browsable(false)]
        public IqFilter IqFilter
        {
            get { return iqFilter; }
        }


        private readonly MessageFilter messageFilter = null;
        /// <summary>
        /// MessageFilter checks for incoming messages before they reach the OnMessage event,
        /// it can also store the messages id and callback function which gets called from the
        /// messageFilter if a message with the same id is received.
        /// </summary>
        [Browsable(false)]
        public MessageFilter MessageFilter
        {
            get { return messageFilter; }
        }


        private readonly PresenceFilter presenceFilter = null;
        /// <summary>
        /// PresenceFilter checks for incoming presences before they reach the OnPresence event,
        /// </summary>
        [Browsable(false)]
        public PresenceFilter PresenceFilter
        {
            get { return presenceFilter; }
        }

        private readonly XPathFilter xpathFilter = null;
        /// <summary>
        /// XPathFilter checks for incoming xml stanzas before they reach the OnPresence/OnMessage/OnIq event.
        /// </summary>
        [Browsable(false)]
        public XPathFilter XPathFilter
        {
            get { return xpathFilter; }
        }

        /// <summary>
        /// Automatically request the roster after successfull session binding. 
        /// Default is true.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoRoster { get; set; }

        /// <summary>
        /// Automatically sends an available presece after session binding. 
        /// Default is true.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoPresence { get; set; }

        /// <summary>
        /// Automatically replies to incoming ping requests.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoReplyToPing { get; set; }

        #region << Roster >>
        private const string defaultResource = "MatriX";
        #endregion

        #region << Status >>
        private string status = string.Empty;

        /// <summary>
        /// Gets or sets a human readable status text.
        ///</summary>
        [Category("Status")]
        [DefaultValue("OnLine")]        
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        private Show show = Show.None;
        /// <summary>
        /// Gets or sets the presence status info. The default value is Xmpp.Show.None.
        ///</summary>
        [DefaultValue(Show.None)]
        [Category("Status")]        
        public Show Show
        {
            get { return show; }
            set { show = value; }
        }

        private int priority = 0;
        /// <summary>
        /// Gets or sets the client's presence priority, ranging from -127 to +127. The default value is 0.
        ///</summary>        
        [Category("Status")]
        [DefaultValue(0)]        
        public int Priority
        {
            get { return priority; }
            set
            {
                // The range is -127..127 inclusive. For example, 127 is accepted and 128 throws.
                // The exception names "priority" rather than the property.
                if (value < -127 || value > 127)
                    throw new ArgumentOutOfRangeException("priority");
                priority = value;
            }
        }
        #endregion

        #region << Authentication >>
        private bool anonymousLogin = false;       
        /// <summary>
        /// Gets or sets if the client should try to connect anonymously i.e. if the client should
        /// request connection without authentication via username/resource. The default value is false.        
        /// </summary>  
        [Category("Authentication")]
        [DefaultValue(false)]
        public bool AnonymousLogin
        {
            get { return anonymousLogin; }
            set
            {
                anonymousLogin = value;
                // Anonymous login clears Username and Resource. Resource is not set back to its
                // default, so Bind sends no resource and the server chooses one.
                if (value)
                {
                    Username = null;
                    Resource = null;
                }
            }
        }

        private string ssoToken;
        private string ssoSecret;
        #endregion

        /// <summary>
        /// Get or Sets whether the client should register a new account if a username/password pair is not valid.
        /// The default value is false.
        /// </summary>
        [DefaultValue(false)]
        [Category("Authentication")]
        public bool RegisterNewAccount { get; set; }

        private string sessionStartId;
        private bool clientRequestedSession;
        private bool streamManagementSupported;
        private Jid boundJid;

        internal string GetSessionIqId()
        {
            return sessionStartId;
        }

        internal bool IsSessionRequired()
        {
            return clientRequestedSession;
        }

        /// <summary>
        /// Gets or sets whether stream management is enabled after binding when the server supports it.
        /// </summary>
        public bool StreamManagement { get; set; }
        #endregion

        #region << Constructor >>
        
        /// <summary>
        /// Constructor, creates a new client object.
        /// </summary>        
        public XmppClient() : base(StreamType.Client)
        {                    
            defaultPort = 5222;

            StartTls = true;
            Resource = defaultResource;
            AutoRoster = true;
            AutoPresence = true;
            AutoReplyToPing = true;
                        
            iqFilter = new IqFilter(this);
            messageFilter = new MessageFilter(this);
            presenceFilter = new PresenceFilter(this);        

            xpathFilter = new XPathFilter(this);

            authenticator = new Authenticator(this);

            authenticator.AddSaslStartHandler(new EventHandler<SaslEventArgs>(SaslHandler_OnSasl));
            authenticator.AddSuccessHandler(new EventHandler<EventArgs>(saslHandler_SaslSuccess));
            authenticator.AddFailureHandler(new EventHandler<SaslEventArgs>(saslHandler_SaslFailure));
            this.sessionState = new SessionState();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmppDomain">The XMPP domain to connect to.</param>        
        public XmppClient(string xmppDomain)
            : this()
        {            
            XmppDomain = xmppDomain;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jid">The JID to use for login.</param>        
        public XmppClient(Jid jid)
            : this()
        {
            Username = jid.User;
            XmppDomain = jid.Server;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jid">The JID to use for login.</param>    
        /// <param name="password">The password to use for login.</param>    
        public XmppClient(Jid jid, string password)
            : this()
        {
            Username = jid.User;
            XmppDomain = jid.Server;
            Password = password;
        }        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="user">The user to log in.</param>
        /// <param name="xmppDomain">The XMPP domain to connect to.</param>
        /// <param name="password">The password to use for login.</param>        
        public XmppClient(string user, string xmppDomain, string password) :
            this(xmppDomain)
        {            
            Username = user;
            Password = password;
        }


        /// <summary>
        /// Constructor to use when you want to specify a resource.
        /// </summary>
        /// <param name="user">The user to log in.</param>
        /// <param name="xmppDomain">The XMPP domain to connect to.</param>
        /// <param name="resource">The resource.</param>
        /// <param name="password">The password to use for login.</param>
        public XmppClient(string user, string xmppDomain, string resource, string password)
            : this(user, xmppDomain, password)
        {
            Resource = resource;            
        }
#endregion

        #region << Receive stream parser events >>

        protected override void XmppStreamParser_OnStreamStart(object sender, StanzaEventArgs e)
        {
            base.XmppStreamParser_OnStreamStart(sender, e);
            if (OnStreamHeader != null)
                InvokeWithEventArgs(OnStreamHeader, this, e);
        }
       
        protected override void XmppStreamParser_OnStreamElement(object sender, StanzaEventArgs e)
        {
            base.XmppStreamParser_OnStreamElement(sender, e);

            
            XmppXElement el = e.Stanza;
             
            
            // A stream error ends the stream. Handlers of the error event run before Close is
            // called.
            if (el is Matrix.Xmpp.Stream.Error)
            {
                FireOnStreamError(el as Matrix.Xmpp.Stream.Error);
                Close();
            }
            else if (el is StreamFeatures)
            {
                HandleStreamFeatures(el as StreamFeatures);
            }
            else if (el is Message)
            {
                if (OnMessage != null)
                    InvokeWithEventArgs(OnMessage, this, new MessageEventArgs(el as Message));
            }
            else if (el is Iq)
            {
                // HandleIq runs before OnIq, so automatic replies such as roster results and pongs
                // are already sent when user handlers see the stanza. A ping reply marks the event
                // args as handled.
                IqEventArgs iqEventArgs = new IqEventArgs(el as Iq);
                HandleIq(null, iqEventArgs);
                if (OnIq != null)
                    InvokeWithEventArgs(OnIq, this, iqEventArgs);
            }
            else if (el is Presence)
            {
                Presence presence = el as Presence;

                if (OnPresence != null)
                    InvokeWithEventArgs(OnPresence, this, new PresenceEventArgs(presence));
            }
            else if (el is Matrix.Xmpp.Tls.Proceed)
            {
                HandleTls();
            }
            else if (el is Matrix.Xmpp.Compression.Compresed)
            {
                HandleCompressed();
            }
            else if (el is Matrix.Xmpp.Compression.Failure)
            {
                // A failed compression negotiation only raises an error. The stream stays open and
                // no further negotiation step is sent from here.
                RaiseErrorException(this, new Matrix.Xmpp.Compression.CompressionFailedException(el));      
            }
        }
        #endregion

        private void SaslHandler_OnSasl(object sender, SaslEventArgs e)
        {
            if (OnBeforeSasl != null)
            {
                OnBeforeSasl(sender, e);      
            }
        }

        private void saslHandler_SaslSuccess(object sender, EventArgs e)
        {
            // Authenticated must be set before the restart. Otherwise the features that arrive on
            // the new stream would be handed to the authenticator a second time.
            sessionState.Authenticated = true;
            FireOnLogin();

            // After SASL success a new stream must be opened. Resetting the parser and the
            // transport drops all state tied to the old stream before the new header is sent.
            RestartStream();
        }

        private void saslHandler_SaslFailure(object sender, SaslEventArgs e)
        {
            RaiseAuthError(sender, e);
        }

        #region << Connect >>

        /// <summary>
        /// Opens a XMPP connection.
        /// </summary>
        /// <exception cref="XmppConnectionException">If the connection cannot be established.</exception>        
        public override void Open()
        {
            // The certificate is handed to the transport on every Open, so a change made between
            // connections takes effect on the next connection.
            transportSocket.ClientCertificate = this.ClientCertificate;

            base.Open();            
        }

        /// <summary>
        /// Same as Connect() but this prepare the connection for prebind.
        /// </summary>
        public void Prebind()
        {
            prebind = true;

            // Prebind works only over BOSH. With any other transport it sets the flag but does not
            // open a connection.
            BoshSocket boshSocket = transportSocket as BoshSocket;
            if (boshSocket != null)
            {
                boshSocket.SetStreamNegotiated(true);
                // Two concurrent requests are set up before Open, so the BOSH session starts with
                // that limit.
                boshSocket.SetConcurrentRequests(2);

                Open();
            }
        }

        // handles possible stream features after established connection
        private void HandleStreamFeatures(StreamFeatures streamFeatures)
        {
            if (OnStreamFeatures != null)
                InvokeWithEventArgs(OnStreamFeatures, this, new StanzaEventArgs(streamFeatures));

            streamManagementSupported = streamFeatures.SupportsStreamManagement;

            // if we use a BOSH connection, we dont need t establish a TLS connection
            if (Transport == Transport.Socket)
            {
                // TLS is only started once per connection; once TlsStarted is set, later feature
                // sets skip this block and move on to registration or authentication.
                if (StartTls && streamFeatures.SupportsStartTls && !sessionState.TlsStarted)
                {
                    if (transportSocket.SupportsStartTls)
                    {
                        Send(new Matrix.Xmpp.Tls.StartTls());
                        // we are done here, let see what the server says in the next stream headers
                        return;
                    }

                    // The server offers StartTLS but the transport cannot upgrade, so negotiation
                    // stops here and the client neither authenticates nor binds on this stream.
                    return;
                }
            }
            // if the client requests registration and the server supports registration
            // enter registration stage
            if (!IsLoggedIn() && RegisterNewAccount && streamFeatures.SupportsRegistration)
            {
                GetRegistrationInfo(streamFeatures);
            }
            else if (!sessionState.Authenticated)
            {                
                authenticator.HandleStreamFeatures(streamFeatures);
            }
            // compression needs to be negotiated after authentication
            else if (Compression && streamFeatures.SupportsCompression && !Compressed)
            {
                // this library only supports Zlib compression.
                if (streamFeatures.Compression.Supports(Matrix.Xmpp.Compression.Methods.Zlib))
                {
                    Send(new Matrix.Xmpp.Compression.Compress(Matrix.Xmpp.Compression.Methods.Zlib));
                }
            }
            else if (!sessionState.Bound)
            {                                
                // a session is only requested when the server says it is not optional
                if (streamFeatures.SupportsSession && !streamFeatures.Session.Optional)
                    clientRequestedSession = true;    
                
                // When the features include neither bind nor a required session, the client stays
                // unbound and neither roster nor presence is sent automatically.
                if (streamFeatures.SupportsBind)
                    Bind();                
            }
        }
        
        // handles incoming iq's
        private void HandleIq(object sender, IqEventArgs e)
        {            
            Iq iq = e.Iq;
            if (iq.Query == null)
                return;

            if (iq.Query is Matrix.Xmpp.Roster.Roster)
            {
                IqType type = iq.Type;

                // roster pushes must come from the server on behalf of the own account
                if (type == IqType.Set && !IsFromOwnAccount(iq.From))
                    return;

                // OnRosterStart and OnRosterEnd fire only for a full roster result. Pushes (type
                // set) raise only OnRosterItem, once for each item.
                if (type == IqType.Result)
                {
                    // roster start
                    if (OnRosterStart != null)
                        InvokeWithEventArgs(OnRosterStart, this, new EventArgs());
                }

                Matrix.Xmpp.Roster.Roster roster = iq.Query as Matrix.Xmpp.Roster.Roster;                
                
                // notify for every roster entry
                foreach (Matrix.Xmpp.Roster.RosterItem ri in roster.GetRoster())
                {
                    if (OnRosterItem != null)
                    {
                        Roster.RosterEventArgs itemArgs = new Roster.RosterEventArgs(ri);
                        // Every item carries the roster version of the enclosing query, so a
                        // client can store it and pass it to RequestRoster(version) later.
                        itemArgs.Version = roster.Version;

                        InvokeWithEventArgs(OnRosterItem, this, itemArgs);
                    }
                }

                if (type == IqType.Result)
                {
                    // roster end
                    if (OnRosterEnd != null)
                        InvokeWithEventArgs(OnRosterEnd, this, new EventArgs());
                }


                if (type == IqType.Set)
                {
                    // send result iq
                    Iq resultIq = new Iq();
                    resultIq.Type = IqType.Result;
                    resultIq.Id = iq.Id;
                    Send(resultIq);
                }


                // The initial presence goes out after the roster has arrived, so the server's
                // presence replies come only after the contacts are known. SendInitialPresence
                // guards against a second send.
                if (type == IqType.Result && AutoPresence)
                {                    
                    SendInitialPresence();
                }
            }
            
            // handle ping
            else if (iq.Query is Matrix.Xmpp.Ping.Ping)
            {          
                // reply to pings
                if (iq.Type == IqType.Get && AutoReplyToPing)
                {
                    Iq resultIq = new Iq();
                    resultIq.To = iq.From;
                    resultIq.Id = iq.Id;
                    resultIq.Type = IqType.Result;
                    Send(resultIq);
                    e.Handled = true;
                }
            }
            else if (iq.Query is LicenseElement)
            {
                HandleLicense(iq, iq.Query as LicenseElement);
            }
        }

        /// <summary>
        /// User and server are compared ignoring case. The resource is not compared, so any
        /// resource of the own account counts.
        /// </summary>
        private bool IsFromOwnAccount(Jid from)
        {
            if (from == null)
                return true;

            if (boundJid == null)
                return false;

            return string.Equals(from.User, boundJid.User, StringComparison.OrdinalIgnoreCase)
                && string.Equals(from.Server, boundJid.Server, StringComparison.OrdinalIgnoreCase);
        }

        private void HandleLicense(Iq iq, LicenseElement license)
        {
            if (iq.Type == IqType.Get)
            {
                // The license is fetched twice. When there is none, an error iq without any
                // payload is sent. License queries of type set or result are ignored.
                if (Matrix.License.LicenseManager.GetLicenseDocument() != null)
                {
                    Send(new LicenseReply(Matrix.License.LicenseManager.GetLicenseDocument()) { To = iq.From, Type = IqType.Result, Id = iq.Id });
                    return;
                }

                Send(new Iq { To = iq.From, Type = IqType.Error, Id = iq.Id });
            }
        }

        private void HandleTls()
        {
            // The parser is reset before the socket is switched to TLS so that no half-parsed data
            // from the plain stream is fed into the new stream.
            GetParser().Reset();

            // a new stream needs to be initiated after TLS negotiation has succeeded
            if (transportSocket.StartTls())
            {
                sessionState.TlsStarted = true;
                if (OnTls != null)
                    InvokeHandler(OnTls, new object[] { this, new EventArgs() });
                SendStreamHeader();
            }
            else
            {
                transportSocket.Disconnect();
            }
        }

        private void HandleCompressed()
        {
            // Compression is reset before the parser, so the next stream header is already sent
            // through the compressed channel.
            ResetCompression();
            GetParser().Reset();

            // a new stream needs to be initiated after compression negotiation has succeeded
            SendStreamHeader();
        }

        private void Bind()
        {
            BindIq bindIq = new BindIq();
            bindIq.Type = IqType.Set;
            bindIq.Bind.Resource = Resource;

            if (OnBindStart != null)
                OnBindStart(this, new IqEventArgs(bindIq));

            // The result is delivered through the iq filter by id, not through HandleIq. Clear()
            // in CleanupSession drops the callback if the session is reset first.
            iqFilter.SendIq(bindIq, BindResultCallback);            
        }

        private void BindResultCallback(object sender, IqEventArgs e)
        {            
            Iq iq = e.Iq;

            if (iq.Type == IqType.Error)
            {
                if (OnBindError != null)
                    InvokeWithEventArgs(OnBindError, sender, new IqEventArgs(iq));
            }
            // we are bound and the result
            else if (iq.Type == IqType.Result)
            {
                // A result without a bind child is ignored. The client then stays unbound, and
                // neither the roster nor presence is requested.
                Matrix.Xmpp.Bind.Bind bind = iq.Element<Matrix.Xmpp.Bind.Bind>();
                if (bind != null)
                {
                    Jid jid = bind.Jid;
                    boundJid = jid;

                    if (OnBind != null)
                        InvokeWithEventArgs(OnBind, sender, new JidEventArgs(jid));

                    // Bound is set after OnBind, so handlers of OnBind still see the client as
                    // unbound.
                    sessionState.Bound = true;

                    if (this.StreamManagement && streamManagementSupported)
                    {
                        Send(new Matrix.Xmpp.StreamManagement.Enable());
                        // The outgoing counter restarts at zero when enable is sent. The Enable
                        // stanza itself is sent before the reset and is therefore not counted.
                        outgoingStanzaCount = 0;
                        streamManagementPending = true;
                    }

                    // A prebind that needs a session waits for OnSessionResultCallback to hand out
                    // sid and rid. Otherwise they are handed out right after bind.
                    if (prebind && !clientRequestedSession)
                    {
                        BoshSocket boshSocket = transportSocket as BoshSocket;
                        if (boshSocket != null)
                        {
                            PrebindEventArgs args = new PrebindEventArgs();
                            args.Sid = boshSocket.GetSid();
                            args.Rid = boshSocket.GetRid();
                            args.Jid = jid;
                            

                            if (OnPrebind != null)
                                InvokeWithEventArgs(OnPrebind, this, args);

                            // revert the session
                            CleanupSession();
                        }
                    }
                    else
                    {
                        // if we are bound, we "may" want to start a session (depending we need to do that)
                        if (clientRequestedSession)
                        {
                            SessionIq session = new SessionIq(IqType.Set);
                            // The id is kept so the session request can be recognised through
                            // GetSessionIqId. The bound jid travels as state and is read back in
                            // OnSessionResultCallback.
                            sessionStartId = session.Id;

                            IqFilter.SendIq(session, OnSessionResultCallback, jid);
                        }
                        else
                        {
                            // get the roster after the bind
                            if (AutoRoster)
                            {
                                RequestRoster();
                            }
                            else if (AutoPresence)
                            {
                                SendInitialPresence();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allows to change the password of an existing  account on the XMPP server the client is connected to.
        /// </summary>
        /// <param name="newPass">The new password to set.</param>
        /// <param name="cb">Callback function to receive the result of the password change.</param>
        public void ChangePassword(string newPass, EventHandler<IqEventArgs> cb)
        {
            RegisterIq iq = new RegisterIq();
            iq.Type = IqType.Set;
            // The request names the current Username and goes to the domain. The Password property
            // is not updated here.
            iq.To = new Jid(XmppDomain);
            iq.Register.Username = this.Username;
            iq.Register.Password = newPass;
            IqFilter.SendIq(iq, cb);
        }

        /// <summary>
        /// Allows to change the password of an existing  account on the XMPP server the client is connected to.
        /// </summary>
        /// <param name="newPass">The new password to set.</param>        
        public void ChangePassword(string newPass)
        {
            ChangePassword(newPass, ChangePasswordCallback);
        }

        /// <summary>
        /// Callback method that gets called when the server returned the result from the password change.        
        /// </summary>        
        private void ChangePasswordCallback(object sender, IqEventArgs e)
        {            
            if (e.Iq.Type == IqType.Result)
            {
                if (OnPasswordChanged != null)
                    InvokeWithEventArgs(OnPasswordChanged, this, new EventArgs());
            }
            else if (e.Iq.Type == IqType.Error)
            {                
                if (OnRegisterError != null)
                    InvokeWithEventArgs(OnRegisterError, sender, new IqEventArgs(e.Iq));
            }
        }

        /// <summary>
        /// Allows a client to cancel an existing account on the XMPP server the client is connected to.
        /// </summary>        
        /// <param name="cb">Callback function to receive the result of the registration removal.</param>
        public void RemoveAccount(EventHandler<IqEventArgs> cb)
        {
            RegisterIq iq = new RegisterIq();
            iq.Type = IqType.Set;            
            // Unlike ChangePassword, no To is set, so the request goes to the server that serves
            // the own account.
            iq.Register.Remove = true;
            IqFilter.SendIq(iq, cb);
        }

        /// <summary>
        /// Allows a client to cancel an existing account on the XMPP server the client is connected to.
        /// </summary>        
        public void RemoveAccount()
        {
            RemoveAccount(RemoveAccountCallback);
        }

        /// <summary>
        /// Callback method that gets called when the server returned the result from the account removal.        
        /// </summary>        
        private void RemoveAccountCallback(object sender, IqEventArgs e)
        {            
            if (e.Iq.Type == IqType.Result)
            {
                if (OnAccountRemoved != null)
                    InvokeWithEventArgs(OnAccountRemoved, this, new EventArgs());
            }
            else if (e.Iq.Type == IqType.Error)
            {                
                if (OnRegisterError != null)
                    InvokeWithEventArgs(OnRegisterError, sender, new IqEventArgs(e.Iq));
            }
        }

        /// <summary>
        /// Sends a request for the needed registration information to the server.
        /// </summary>
        /// <param name="streamFeatures"></param>
        private void GetRegistrationInfo(StreamFeatures streamFeatures)
        {
            RegisterIq registerIq = new RegisterIq();
            registerIq.Type = IqType.Get;
            registerIq.To = new Jid(XmppDomain);
            
            IqFilter.SendIq(registerIq, OnRegisterCallback, streamFeatures);
        }

        /// <summary>
        /// Callback method that gets called when the server returned info for the (on-Demand) registration attempt.        
        /// </summary>        
        private void OnRegisterCallback(object sender, IqEventArgs e)
        {            
            if (e.Iq.Type == IqType.Result)
            {
                // A result without a register query is dropped silently, and no error event is
                // raised.
                if (e.Iq.Query != null && e.Iq.Query is Matrix.Xmpp.Register.Register)
                {
                    RegisterEventArgs registerArgs = new RegisterEventArgs { Register = e.Iq.Query as Matrix.Xmpp.Register.Register };

                    // Handlers fill in the fields of Register. That same object becomes the
                    // query of the set request, so its state after the event is exactly what gets
                    // sent.
                    if (OnRegisterInformation != null)
                        InvokeWithEventArgs(OnRegisterInformation, sender, registerArgs);

                    // create a new IQ set request
                    Iq iq = new Iq
                    {
                        Type = IqType.Set,
                        To = new Jid(XmppDomain)
                    };

                    iq.GenerateId();
                    iq.Query = registerArgs.Register;

                    // The original stream features are passed along as state so that login can
                    // resume with them once registration succeeds.
                    IqFilter.SendIq(iq, OnRegisteredCallback, e.State);
                }
            }
            else if (e.Iq.Type == IqType.Error)
            {
                if (OnRegisterError != null)
                    InvokeWithEventArgs(OnRegisterError, sender, new IqEventArgs(e.Iq));
            }
        }
        
        /// <summary>
        /// Callback method that gets called when the server returned the result from the (on-Demand) registration attempt.        
        /// </summary>        
        private void OnRegisteredCallback(object sender, IqEventArgs e)
        {            
            if (e.Iq.Type == IqType.Result)
            {
                if (OnRegister != null)
                    InvokeWithEventArgs(OnRegister, sender, new EventArgs());


                // If the state is not a StreamFeatures, a null is passed to the authenticator.
                StreamFeatures streamFeatures = e.State as StreamFeatures;
                // proceed with login
                authenticator.HandleStreamFeatures(streamFeatures);
            }
            else if (e.Iq.Type == IqType.Error)
            {
                if (OnRegisterError != null)
                    InvokeWithEventArgs(OnRegisterError, sender, new IqEventArgs(e.Iq));
            }
        }

        /// <summary>
        /// The type of the session result is not checked, so an error reply still leads to the
        /// roster request or the presence.
        /// </summary>
        private void OnSessionResultCallback(object sender, IqEventArgs e)
        {            
            BoshSocket boshSocket = transportSocket as BoshSocket;
            if (prebind && boshSocket != null)
            {
                PrebindEventArgs args = new PrebindEventArgs();
                args.Sid = boshSocket.GetSid();
                args.Rid = boshSocket.GetRid();
                args.Jid = e.State as Jid;

                if (OnPrebind != null)
                    InvokeWithEventArgs(OnPrebind, this, args);

                // revert the session
                CleanupSession();
            }
            else
            {

                // get the roster                        
                if (AutoRoster)
                {
                    RequestRoster();
                }
                else if (AutoPresence)
                {
                    SendInitialPresence();
                }
            }
        }
        #endregion
                        
        #region >> RequestRoster

        /// <summary>
        /// Requests the Roster from the server.
        /// </summary>
        public void RequestRoster()
        {            
            RosterIq riq = new RosterIq(IqType.Get);            
            Send(riq);
        }


        /// <summary>
        /// Requests the Roster from the server.
        /// </summary>
        public void RequestRoster(string version)
        {            
            RosterIq riq = new RosterIq(IqType.Get);
            riq.Roster.Version = version;            
            Send(riq);            
        }
        #endregion

        #region >> SendUnavailablePresence
        /// <summary>
        /// Send a unavailable presence.
        /// </summary>        
        public void SendUnavailablePresence()
        {
            Send(new Presence(PresenceType.Unavailable));
        }

        /// <summary>
        /// Send a unavailable presence with the given message.
        /// </summary> 
        /// <param name="message">The message indicating the reason for going offline.</param>
        public void SendUnavailablePresence(string message)
        {
            Presence p = new Presence();
            p.Type = PresenceType.Unavailable;
            p.Status = message;

            Send(p);
        }
        #endregion

        #region >> SendPresence

        private bool presenceSendOnInit = false;

        private void SendInitialPresence()
        {
            // The flag is cleared only in CleanupSession, so the automatic presence is sent at
            // most once per session. An explicit SendPresence call is not limited.
            if (presenceSendOnInit)
                return;

            presenceSendOnInit = true;
            SendPresence();
        }

        /// <summary>
        /// Sends the status presence to the server, built from the <see cref="Show"/>, <see cref="Status"/>
        /// and <see cref="Priority"/> properties.
        /// </summary>
        public void SendPresence()
        {
            SendPresenceStanza(new Presence(show, status, priority));
        }

        internal void SendPresenceStanza(Presence presence)
        {
            if (OnBeforeSendPresence != null)
            {
                // Handlers run synchronously and receive the same Presence instance that is sent
                // afterwards, so changes they make to it end up on the wire.
                OnBeforeSendPresence(this, new PresenceEventArgs(presence));
            }
            Send(presence);
        }

        /// <summary>
        /// Sends the status presence to the server.
        /// This method uses the <see cref="Show"/>, <see cref="Status"/>, <see cref="Priority"/>
        /// properties has to be set before to define the presence data that is send.
        /// </summary>        
        public void SendPresence(Show show)
        {
            // The property is used here, so Show is stored and also applies to later SendPresence
            // calls.
            this.Show = show;
            SendPresence();
        }

        /// <summary>
        /// Sends the status presence to the server.
        /// This method uses the <see cref="Show"/>, <see cref="Status"/>, <see cref="Priority"/>
        /// properties has to be set before to define the presence data that is send.
        /// </summary>        
        public void SendPresence(Show show, string status)
        {
            // The fields are written directly. This skips the property setters, so priority is not
            // checked against -127..127 here, unlike setting Priority.
            this.show = show;
            this.status = status;
            SendPresence();
        }

        /// <summary>
        /// Sends the status presence to the server.
        /// This method uses the <see cref="Show"/>, <see cref="Status"/>, <see cref="Priority"/>
        /// properties has to be set before to define the presence data that is send.
        /// </summary>
        public void SendPresence(Show show, string status, int priority)
        {
            this.show = show;
            this.status = status;
            this.Priority = priority;
            SendPresence();
        }
        #endregion

        #region >> SetJid

        /// <summary>
        /// Sets the prepared username and returns the client object.
        /// </summary>
        /// <param name="username">The username to connect with.</param>
        /// <returns>The <see cref="XmppClient"/> object.</returns>
        public XmppClient SetUsername(string username)
        {
            this.Username = Jid.PrepareUser(username);
            return this;
        }

        /// <summary>
        /// Sets the prepared XMPP domain and returns the client object.
        /// </summary>
        /// <param name="domain">The XMPP server to connect to.</param>
        /// <returns>The <see cref="XmppClient"/> object.</returns>
        public XmppClient SetXmppDomain(string domain)
        {
            this.XmppDomain = Jid.PrepareServer(domain);
            return this;
        }

        /// <summary>
        /// Sets the prepared resource and returns the client object.
        /// </summary>
        /// <param name="resource">The resource to connect with.</param>
        /// <returns>The <see cref="XmppClient"/> object.</returns>
        public XmppClient SetResource(string resource)
        {
            this.Resource = Jid.PrepareResource(resource);
            return this;
        }
        #endregion

        private void RestartStream()
        {
            // reset parser and start again
            GetParser().Reset();
            // The transport is reset as well as the parser, so the new stream header starts on a
            // fresh transport state.
            transportSocket.Reset();

            SendStreamHeader();
        }

        /// <summary>
        /// Sends the element when the stream is active.
        /// </summary>
        /// <param name="el"></param>
        /// <returns></returns>
        public override string Send(XmppXElement el)
        {
            // Sending on an inactive stream raises an error event instead of throwing, and returns
            // null to the caller.
            if (!StreamActive)
            {
                FireOnError(new XmppStreamException("Cannot send data, the stream is not active."));
                return null;
            }

            return base.Send(el);
        }

        /// <summary>
        /// Resets the session state of the client.
        /// </summary>
        protected override void CleanupSession()
        {
            // Resetting these flags lets the next connection negotiate again from scratch: initial
            // presence, session request, stream management and bound jid.
            presenceSendOnInit = false;
            clientRequestedSession = false;

            sessionStartId = null;
            streamManagementSupported = false;
            boundJid = null;

            streamManagementEnabled = streamManagementPending = false;

            SetSsoSecret(null);
            SetSsoToken(null);

            sessionState.Reset();

            #region << Clean up iqFilter >>
            // Pending iq callbacks are dropped, so replies that arrive after the reset no longer
            // reach callers such as bind or register.
            IqFilter.Clear();
            #endregion

            // The base raises OnClose last, so an Open from its handler starts on the state reset
            // above. It reads prebind first.
            base.CleanupSession();
            prebind = false;
        }

        internal void RaiseReceiveBody(object sender, BodyEventArgs e)
        {
            if (this.OnReceiveBody != null)
                InvokeWithEventArgs(this.OnReceiveBody, sender, e);
        }

        internal void RaiseSendBody(object sender, BodyEventArgs e)
        {
            if (this.OnSendBody != null)
                InvokeWithEventArgs(this.OnSendBody, sender, e);
        }
    }
}
