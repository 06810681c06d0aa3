/*
 * Connects a TCP client to a server, either directly or through a SOCKS4, SOCKS5 or HTTP tunnel
 * proxy, can wrap the stream in TLS, and then runs a read loop and a queued write path. Connect
 * leads through ResolveDns and OnDnsResolved to BeginConnect, or to BeginSynchronousConnect for
 * old style SSL without a proxy, and ends in EndConnect or EndConnectProxy. Those two start
 * Receive and raise the connect event. All paths share the socket and networkStream fields;
 * StartTls and the old style SSL step replace that stream with an SslStream, so later reads and
 * writes go through TLS. Send keeps at most one write outstanding and queues the rest, and
 * Disconnect tears down socket and stream and empties the queue.
 */
namespace Matrix.Net
{
  using System;
  using System.Net;
  using System.Net.Sockets;
  using System.Security.Authentication;
  using System.Security.Cryptography.X509Certificates;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Net.Security;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using Xml;
  using Proxy;
  
  /// <summary>
  /// This class represents a TCP socket which can connect to a tcp server.
  /// </summary>
  public class ClientSocket : BaseSocket
  {
    #region << Constructors >>
    /// <summary>
    /// Creates a new, unconnected client socket.
    /// </summary>
    public ClientSocket()
    {
    }

    /// <summary>
    /// Creates a client socket on top of an already connected socket.
    /// </summary>
    internal ClientSocket(Socket socket)
    {
      // Wraps a socket that is already connected, so no DNS or connect step runs for this
      // instance.
      this.socket = socket;
      // The stream does not own the socket, so disposing it leaves the socket open; Disconnect
      // closes the socket itself.
      this.networkStream = new NetworkStream(this.socket, false);
    }
    #endregion

    #region << Public Properties >>

    /// <summary>
    /// Specifies whether this socket uses the old style immediate ssl.
    /// <remarks>Usually port 5223 uses old style ssl.</remarks>
    /// </summary>
    internal bool OldStyleSsl { get; set; }

    /// <summary>
    /// Start Transport layer security (TLS).
    /// </summary>
    public override bool StartTls()
    {
      // None lets the system pick the newest protocol it holds secure, not one fixed version.
      SecurityResult result = DoStartSecurityLayer(SslProtocols.None);
      // A failed handshake is reported twice: through the error event and through the false return
      // value.
      if (!result.IsSuccess())
      {
        FireOnError(result.GetError());
      }

      return result.IsSuccess();
    }

    /// <summary>
    /// Start Transport layer security (TLS).
    /// </summary>
    private SecurityResult DoStartSsl()
    {
      // Used for old style SSL, where the handshake runs right after the TCP connect and before
      // any other data.
      return this.DoStartSecurityLayer(SslProtocols.None);
    }

    /// <summary>
    /// Start Transport layer security (TLS) as server. 
    /// </summary>
    public override bool StartTlsAsServer(X509Certificate serverCertificate)
    {
      return DoStartTlsAsServer(serverCertificate);
    }

    /// <summary>
    /// Wraps the current stream in an SslStream and runs the client handshake against XmppDomain,
    /// so the server certificate is checked for that name, not for the host or proxy actually
    /// dialed. Any exception becomes a failed SecurityResult instead of being thrown.
    /// </summary>
    private SecurityResult DoStartSecurityLayer(SslProtocols protocol)
    {
      SecurityResult result;
      X509Certificate2Collection certificateCollection;

      // With false, disposing the SslStream also disposes the inner stream; the callbacks hand
      // certificate acceptance to ValidateServerCertificate and client certificate choice to
      // SelectLocalCertificate.
      SslStream sslStream = new SslStream(this.networkStream, false, ValidateServerCertificate, SelectLocalCertificate);
      try
      {
        certificateCollection = null;
        // A client certificate is offered only when one is set; otherwise no collection is passed
        // and SelectLocalCertificate returns null.
        if (ClientCertificate != null)
        {
          certificateCollection = new X509Certificate2Collection();
          certificateCollection.Add(ClientCertificate);
        }
        // The last argument turns certificate revocation checking off.
        sslStream.AuthenticateAsClient(XmppDomain, certificateCollection, protocol, false);
        // The stream is swapped only after a successful handshake, so on failure the plain stream
        // stays in place.
        this.networkStream = sslStream;

        result = new SecurityResult(true);
      }
      catch (AuthenticationException e)
      {
        // The server name must match the name on the server certificate.
        result = new SecurityResult(false, e);
      }
      catch (Exception e)
      {
        result = new SecurityResult(false, e);
      }
      return result;
    }

    /// <summary>
    /// Server-side counterpart of DoStartSecurityLayer: on success the stream becomes the
    /// SslStream; on any exception it returns false and raises no error event.
    /// </summary>
    private bool DoStartTlsAsServer(X509Certificate serverCertificate)
    {
      bool success;

      SslStream sslStream = new SslStream(this.networkStream);
      try
      {
        sslStream.AuthenticateAsServer(serverCertificate);
        this.networkStream = sslStream;
        success = true;
      }
      catch (AuthenticationException)
      {
        success = false;
      }
      catch (Exception)
      {
        success = false;
      }

      return success;
    }

    /// <summary>
    /// The value returned here decides whether the handshake goes on, so acceptance rests on the
    /// OnValidateCertificate handlers.
    /// </summary>
    private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      return this.FireOnValidateCertificate(sender, certificate, chain, sslPolicyErrors);
    }

    /// <summary>
    /// localCertificates is the collection built in DoStartSecurityLayer, so when ClientCertificate
    /// is set, its first item is that certificate.
    /// </summary>
    public X509Certificate SelectLocalCertificate(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
    {
      if (this.ClientCertificate == null)
      {
        return null;
      }

      if (localCertificates != null && localCertificates.Count > 0)
      {
        return localCertificates[0];
      }

      return null;
    }

    /// <summary>
    /// Username for proxy authentication.
    /// </summary>
    public string ProxyUser
    {
      get { return m_ProxyUser; }
      set { m_ProxyUser = value; }
    }

    /// <summary>
    /// Password for proxy authentication.
    /// </summary>
    public string ProxyPass
    {
      get { return m_ProxyPass; }
      set { m_ProxyPass = value; }
    }

    /// <summary>
    /// The proxy type of the proxy server.
    /// </summary>
    public ProxyType ProxyType
    {
      get { return m_ProxyType; }
      set { m_ProxyType = value; }
    }

    /// <summary>
    /// The domain or ip address of the proxy server.
    /// </summary>
    public string ProxyHostname
    {
      get { return m_ProxyHostname; }
      set { m_ProxyHostname = value; }
    }

    /// <summary>
    /// The port number of the proxy server. 
    /// The standard port number of a socks proxy is 1080.
    /// </summary>
    public int ProxyPort
    {
      get { return m_ProxyPort; }
      set { m_ProxyPort = value; }
    }
    #endregion

    #region << Public methods >>
    /// <summary>
    /// Check if the connection to the server is established.
    /// </summary>
    public override bool Connected
    {
      // Reports false while no socket exists, as before Connect and after Disconnect.
      get { return socket != null ? socket.Connected : false; }
    }

    public override bool SupportsStartTls
    {
      get { return true; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Dials the proxy host when a proxy is set, because the proxy connectors pass the real
    /// Hostname on to the proxy. An IP literal goes straight to BeginConnect; a name is looked up
    /// asynchronously and continues in OnDnsResolved.
    /// </summary>
    internal void ResolveDns()
    {
      IPAddress ipadr = null;
      string hostname = ProxyType == ProxyType.None ? Hostname : ProxyHostname;

      if (!IPAddress.TryParse(hostname, out ipadr))
      {
        // dns name
        try
        {
          Dns.BeginGetHostEntry(hostname, OnDnsResolved, null);
        }
        catch { }
      }
      else
      {
        // ip
        BeginConnect(ipadr);
      }
    }

    /// <summary>
    /// Runs on the DNS callback thread. Only a direct old style SSL connection tries every resolved
    /// address in turn; all other cases dial just the first. An empty address list throws on the
    /// index and is reported through the error event.
    /// </summary>
    private void OnDnsResolved(IAsyncResult asyncResult)
    {
      IPHostEntry h = null;
      try
      {
        
          h = Dns.EndGetHostEntry(asyncResult);
        if (ProxyType == ProxyType.None)
        {
            if (this.OldStyleSsl)
            {
                // The flag must be set before connecting, because EndConnect reads it to decide
                // whether to wake the waiting thread.
                this._synchronousConnect = true;
                this.BeginSynchronousConnect(h);
            }
            else
            {
                this._synchronousConnect = false;
                this.BeginConnect(h.AddressList[0]);
            } 
        }
        else
        {
          _synchronousConnect = false;
          BeginConnect(h.AddressList[0]);
        }
      }
      catch (Exception ex)
      {
        FireOnError(ex);
      }
    }

    /// <summary>
    /// An IPv6 socket is made only when the OS supports IPv6 and the address is IPv6; every other
    /// case gets an IPv4 socket.
    /// </summary>
    private static Socket CreateSocket(IPAddress ip)
    {
      if (Socket.OSSupportsIPv6)
      {
        if (ip.AddressFamily == AddressFamily.InterNetworkV6)
        {
          return new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
        }
      }
      return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    }

    /// <summary>
    /// Starts an asynchronous connect and blocks up to 5000 ms until EndConnect pulses _syncLock.
    /// Wait returns on either the pulse or the timeout, so success is judged by Connected
    /// afterwards. A failed socket is closed and cleared so the next address starts fresh.
    /// </summary>
    private bool SynchronousConnect(IPAddress ip)
    {
      IPEndPoint endpoint = new IPEndPoint(ip, Port);
      socket = CreateSocket(ip);
      socket.BeginConnect(endpoint, EndConnect, null);
      lock (_syncLock)
      {
        Monitor.Wait(_syncLock, 5000);
      }

      if (Connected)
      {
        return true;
      }
      else
      {
        this.socket.Close();
        this.socket = null;
        return false;
      }
    }

    /// <summary>
    /// Blocks the calling thread up to 5 s per address; three unreachable addresses, for example,
    /// can take about 15 s before the error is raised. lastException is cleared first so the
    /// reported cause comes from this attempt only.
    /// </summary>
    private void BeginSynchronousConnect(IPHostEntry he)
    {
      lastException = null;
      foreach (IPAddress ip in he.AddressList)
      {
        if (SynchronousConnect(ip))
        {
          break;
        }
      }

      if (Connected)
      {
        // success!
      }
      else
      {
        // The inner exception is the last failure EndConnect recorded during these attempts, or
        // null when none was recorded.
        FireOnError(new SocketConnectException("Can't connect to server!", lastException));
      }
    }

    private void BeginConnect(IPAddress ip)
    {
      socket = CreateSocket(ip);
      // With a proxy, the TCP connection goes to the proxy's port; the target server's Port is
      // handed to the connector instead.
      IPEndPoint endPoint = new IPEndPoint(ip, ProxyType == ProxyType.None ? Port : ProxyPort);

      switch (ProxyType)
      {
        // For any other ProxyType value, the socket is created but no connect starts and no event
        // follows.
        default:
          return;

        case ProxyType.None:
          socket.BeginConnect(endPoint, EndConnect, null);
          break;

        case ProxyType.Socks4:
          // The connectors negotiate the tunnel to Hostname and Port over this socket and report
          // the outcome to EndConnectProxy; endPoint is the proxy address they dial.
          new Socks4Connector(socket, ProxyUser).Connect(Hostname, this.Port, EndConnectProxy, endPoint);
          break;

        case ProxyType.Socks5:
          new Socks5Connector(socket, ProxyUser, ProxyPass).Connect(Hostname, this.Port, EndConnectProxy, endPoint);
          break;

        case ProxyType.HttpTunnel:
          new HttpTunnelConnector(socket, ProxyUser, ProxyPass).Connect(Hostname, Port, EndConnectProxy, endPoint);
          break;
      }
    }

    /// <summary>
    /// Completes a direct connect. On the synchronous path the pulse wakes SynchronousConnect, and
    /// failures go into lastException instead of being raised, so only BeginSynchronousConnect
    /// reports the final error.
    /// </summary>
    private void EndConnect(IAsyncResult ar)
    {
      try
      {
        socket.EndConnect(ar);

        // synchronous connect session
        if (this._synchronousConnect)
        {
          lock (this._syncLock)
          {
            Monitor.Pulse(this._syncLock);
          }

          // continue regularly...
        }

        // For old style SSL the handshake must finish before the read loop starts, because Receive
        // reads through whatever stream networkStream holds at that moment.
        networkStream = new NetworkStream(socket);

        // normal SSL (old style SSL)
        if (OldStyleSsl)
        {
          SecurityResult result = this.DoStartSsl();
          if (!result.IsSuccess())
          {
            Disconnect();
            FireOnError(result.GetError());
            return;
          }
        }
        // The read loop is already running by the time connect handlers run.
        Receive();
        FireOnConnect();
      }
      catch (Exception ex)
      {
        if (_synchronousConnect)
        {
          lastException = new SocketConnectException("Can't connect to server!", ex);
          lock (this._syncLock)
          {
            Monitor.Pulse(this._syncLock);
          }
        }
        else
        {
          FireOnError(ex);
        }
      }
    }

    /// <summary>
    /// Callback of the proxy connectors; a null error means the tunnel is up, and setup then
    /// matches EndConnect.
    /// </summary>
    private void EndConnectProxy(Exception error)
    {
      if (error == null)
      {
        networkStream = new NetworkStream(socket);
        if (OldStyleSsl)
        {
          SecurityResult result = this.DoStartSsl();
          if (!result.IsSuccess())
          {
            Disconnect();
            FireOnError(result.GetError());
            return;
          }
        }

        Receive();
        FireOnConnect();
      }
      else
      {
        // Only the socket is closed here; a failed proxy negotiation raises no disconnect event.
        socket.Close();
        FireOnError(error);
      }
    }

    /// <summary>
    /// Each read refills readBuffer and resumes in EndReceive, which calls Receive again, so one
    /// read is outstanding at a time.
    /// </summary>
    private void Receive()
    {
      // ReadAsync, not BeginRead: Mono's SslStream queues a BeginWrite behind a pending BeginRead,
      // so that nothing would be sent over TLS until the server sends something.
      this.networkStream.ReadAsync(this.readBuffer, 0, ClientSocket.BUFFERSIZE).ContinueWith(this.EndReceive);
    }

    /// <summary>
    /// ContinueWith also runs for faulted tasks. GetResult rethrows the original exception rather
    /// than an AggregateException, so the IOException and ObjectDisposedException handlers below
    /// can match it.
    /// </summary>
    private void EndReceive(Task<int> read)
    {
      int length;

      try
      {
        // A null stream means Disconnect already ran, so the loop ends quietly.
        if (networkStream == null || read == null)
        {
          return;
        }

        length = read.GetAwaiter().GetResult();

        // still bytes to process?
        if (length > 0)
        {
          // Handlers get the shared readBuffer, which the next read overwrites, so they must use
          // or copy the bytes before returning.
          FireOnReceive(this.readBuffer, 0, length);

          // make sure we didnt disconnect
          if (Connected)
          {
            Receive();
          }
        }
        else
        {
          // A zero-byte read signals that the peer closed the connection, so it ends this side
          // too.
          Disconnect();
        }
      }
      catch (ObjectDisposedException)
      {
        /* socket closed eat the exception and leave */
      }
      catch (IOException)
      {
        Disconnect();
      }
      catch (Exception ex)
      {
        System.Console.WriteLine(ex.Message);
        // Reading has stopped: the connection ends with the error.
        FireOnError(ex);
        Disconnect();
      }
    }

    /// <summary>
    /// Send serverdata
    /// </summary>
    /// <param name="data">The data to send</param>
    /// <returns>The unique Id of the send operation or null if there is
    /// no connection or the data parameter is empty.</returns>
    public override string Send(string data)
    {
      // Null and empty strings send nothing and get no Id; anything else goes out as UTF-8.
      if (string.IsNullOrEmpty(data))
      {
        return null;
      }
      return this.Send(Encoding.UTF8.GetBytes(data));
    }

    /// <summary>
    /// Send data with ClientSocket.
    /// </summary>
    /// <param name="bData">The data to send.</param>
    /// <returns>The unique Id of the send operation.</returns>
    public override String Send(byte[] bData)
    {
      // Without a stream there is nothing to write to, so the connection is torn down and null is
      // returned.
      if (this.networkStream == null)
      {
        this.pendingSend = false;
        this.Disconnect();
        return null;
      }

      // Locks together with EndSend so pendingSend and the queue change as one. At most one
      // BeginWrite is outstanding, and data sent meanwhile waits in order. The Id is a fresh GUID
      // per call and is returned even when the data is only queued.
      lock (this)
      {
        SocketEventArgs sendEventArgs = null;
        try
        {
          sendEventArgs = new SocketEventArgs();
          sendEventArgs.Data = bData;
          sendEventArgs.Id = Guid.NewGuid().ToString();

          if (this.pendingSend)
          {
            this.sendQueue.Enqueue(sendEventArgs);
          }
          else
          {
            this.pendingSend = true;
            this.networkStream.BeginWrite(bData, 0, bData.Length, this.EndSend, sendEventArgs);
          }
        }
        catch (NullReferenceException ex)
        {
          this.pendingSend = false;
          this.FireOnError(ex);
          this.Disconnect();
        }
        catch (Exception ex)
        {
          this.pendingSend = false;
          this.FireOnError(ex);
          this.Disconnect();
        }

        return sendEventArgs == null ? null : sendEventArgs.Id;
      }
    }

    /// <summary>
    /// Completes the outstanding write, raises the sent events, then starts the next queued item.
    /// Monitor locks are reentrant, so calling Send under this lock does not deadlock.
    /// </summary>
    private void EndSend(IAsyncResult ar)
    {
      lock (this)
      {
        SocketEventArgs args = null;
        try
        {
          if (networkStream != null)
          {
            networkStream.EndWrite(ar);
            args = ar.AsyncState as SocketEventArgs;
            this.FireOnSent(args);
          }
          else
          {
            pendingSend = false;
            Disconnect();
            return;
          }
        }
        catch (SocketException)
        {
          Disconnect();
          return;
        }
        catch (ObjectDisposedException)
        {
          // The stream was disposed by Disconnect, which has already reset the send state.
          return;
        }
        catch (Exception ex)
        {
          FireOnError(ex);
          Disconnect();
          return;
        }

        FireOnSend(args.Data, 0, args.Data.Length);
        // pendingSend is cleared before dequeuing so Send writes the next item at once instead of
        // queueing it again.
        this.pendingSend = false;

        if (this.sendQueue.Count > 0)
        {
          SocketEventArgs sendEventArgs = this.sendQueue.Dequeue();
          this.Send(sendEventArgs.Data);
        }
      }
    }

    /// <summary>
    /// Disconnect from the server.
    /// </summary>
    public override void Disconnect()
    {
      // Base cleanup always runs, but when there is no socket the call ends early without a
      // disconnect event.
      base.Disconnect();

      if (socket == null)
      {
        return;
      }

      // send TCP packets before diconnect..
      try
      {
        if (socket.Connected)
        {
          // Shutdown before Close lets queued outgoing data go out first.
          socket.Shutdown(SocketShutdown.Both);
        }
      }
      catch (Exception) { }

      try
      {
        socket.Close();
      }
      catch (Exception) { }


      // raise event
      FireOnDisconnect();

      // freeup
      if (networkStream != null)
      {
        // For an SslStream this also disposes the inner stream, since it was created with
        // leaveInnerStreamOpen false.
        networkStream.Dispose();
      }

      networkStream = null;
      socket = null;

      // Resets the send state so a later connection does not inherit queued data.
      pendingSend = false;
      sendQueue.Clear();
    }

    #endregion

    /// <summary>
    /// Connect to a specified server with the specified port.
    /// </summary>
    public void Connect(string host, int port)
    {
      // Both are stored before Connect, because ResolveDns, the proxy connectors and EndConnect
      // read them later on callback threads.
      this.Hostname = host;
      this.Port = port;
      Connect();
    }

    /// <summary>
    /// Start an asynchronous connection to the server.
    /// </summary>
    public override void Connect()
    {
      // Returns at once; the outcome arrives later through the connect or error event.
      base.Connect();
      ResolveDns();
    }

    #region Fields

    /// <summary>
    /// The read buffer size.
    /// </summary>
    private const int BUFFERSIZE = 4096;

    private string m_ProxyUser;
    private string m_ProxyPass;
    private ProxyType m_ProxyType = ProxyType.None;
    private string m_ProxyHostname;
    /// <summary>
    /// Used as the proxy port unless ProxyPort is set.
    /// </summary>
    private int m_ProxyPort = 1080;

    /// <summary>
    /// The read buffer.
    /// </summary>
    private readonly byte[] readBuffer = new byte[BUFFERSIZE];

    /// <summary>
    /// The underlying socket which is used for tcp connections.
    /// </summary>
    private Socket socket;

    /// <summary>
    /// The send queue where all the outgoing data is stored.
    /// </summary>
    private readonly Queue<SocketEventArgs> sendQueue = new Queue<SocketEventArgs>();

    /// <summary>
    /// The networkstram used for network transmission.
    /// </summary>
    private Stream networkStream;

    /// <summary>
    /// Synclock used to make the socket synchronously connect.
    /// </summary>
    private readonly object _syncLock = new object();

    /// <summary>
    /// The lastException which occured.
    /// </summary>
    private Exception lastException = new Exception();

    /// <summary>
    /// Specifies if a pending send operation is still in progress and a new send
    /// operation can be deployed.
    /// </summary>
    private bool pendingSend;

    /// <summary>
    /// When a synchronous connection is started the BaseSocket class uses additional
    /// approach to connect a DNS server by its name instead of the IP.
    /// </summary>
    private bool _synchronousConnect;

    #endregion

  }
}
