#region Using Directives

using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Matrix;
using Matrix.Xml;

#endregion

namespace Matrix.Net
{
	/// <summary>
	/// Provides socket features for practically any transport.
	/// </summary>
	public abstract class BaseSocket
	{
		/// <summary>
		/// Will notify backend when receiving succeeded.
		/// </summary>
		public event EventHandler<SocketEventArgs> OnReceive;

		/// <summary>
		/// This event can be used for debugging purpose, it is not necessary to use it.
		/// </summary>
		public event EventHandler<SocketEventArgs> OnSend;

		/// <summary>
		/// Raised through FireOnSent with args built by the derived socket, unlike OnSend, which
		/// builds its args from the raw buffer.
		/// </summary>
		public event EventHandler<SocketEventArgs> OnSent;

		/// <summary>
		/// Will notify backend when connected.
		/// </summary>
		public event EventHandler<EventArgs> OnConnect;

		/// <summary>
		/// Triggered after disconnecting.
		/// </summary>
		public event EventHandler<EventArgs> OnDisconnect;

		/// <summary>
		/// Notifying backend, when exception occurred.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> OnError;

		/// <summary>
		/// This event is called before authenticating the new server connection.
		/// It can be used to validate the server certificate for example.
		/// </summary>
		public event RemoteCertificateValidationCallback OnValidateCertificate;

		/// <summary>
		/// Gets or sets the XMPP server hostname.
		/// </summary>
		public string Hostname { get; set; }

		/// <summary>
		/// Gets or sets the XMPP server domain.
		/// </summary>
		public string XmppDomain { get; set; }

		/// <summary>
		/// Gets or sets the XMPP server port.
		/// </summary>
		public int Port { get; set; } = 5222;
		
		/// <summary>
		/// Gets or sets the client certificate. Only relevant
		/// when the client is at the same time the server in a server-to-server connection.
		/// </summary>
		public X509Certificate2 ClientCertificate { get; set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BaseSocket"/> class.
		/// </summary>
		protected BaseSocket()
		{
			
		}
		
		#region Protected helper methods FireOn...
		
		/// <summary>
		/// Fires on connect.
		/// </summary>
		protected void FireOnConnect()
		{
			// Checking for null first means raising the event is a no-op when nobody has
			// subscribed.
			if (OnConnect != null)
			{
				this.OnConnect(this, new EventArgs());
			}
		}
		
		/// <summary>
		/// Fires on disconnect.
		/// </summary>		
		protected void FireOnDisconnect()
		{
			if (OnDisconnect != null)
			{
				this.OnDisconnect(this, new EventArgs());
			}
		}
		
		/// <summary>
		/// Fires on receive.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="length">The length.</param>
		protected void FireOnReceive(byte[] data, int offset, int length)
		{
			if (OnReceive != null)
			{						
				// Data is passed as the caller's buffer, with offset and length marking the valid
				// slice; handlers should read only that range, because the rest of the array may
				// hold stale bytes.
				OnReceive(this, new SocketEventArgs() { Data = data, Offset = offset, Length = length });
			}
		}
		
		/// <summary>
		/// Fires the <see cref="BaseSocket.OnSend"/> event.
		/// Used for debugging.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="offset">The offset.</param>		
		/// <param name="lenght">The lenght.</param>
		protected void FireOnSend(byte[] data, int offset, int lenght)
		{
			if (OnSend != null)
			{
				// Passes the outgoing buffer slice as is; the event is informational and does not
				// change what is sent.
				OnSend(this, new SocketEventArgs() { Data = data, Offset = offset, Length = lenght });
			}
		}
		
		/// <summary>
		/// Fires the <see cref="BaseSocket.OnSent"/> event.
		/// </summary>
		/// <param name="args">The <see cref="SocketEventArgs"/> instance containing the event data.</param>
		protected void FireOnSent(SocketEventArgs args)
		{
			if (OnSent != null)
			{
				OnSent(this, args);
			}
		}
		
		/// <summary>
		/// Fires the <see cref="BaseSocket.OnError"/> event.
		/// It's for logging purpose only.
		/// </summary>	
		/// <param name="ex">The exception.</param>
		protected void FireOnError(Exception ex)
		{
			if (OnError != null)
			{
				// The exception is only wrapped and reported here; raising the event neither
				// rethrows it nor closes the socket.
				OnError(this, new ExceptionEventArgs(ex));
			}
		}
		
		/// <summary>
		/// Fires the <see cref="BaseSocket.OnValidateCertificate"/> event.
		/// </summary>	
		/// <param name="sender">An object that contains state information for this validation.</param>
		/// <param name="certificate">The certificate.</param>
		/// <param name="chain">The chain.</param>
		/// <param name="sslPolicyErrors">One or more errors associated with the remote certificate.</param>
		/// <remarks>Without a handler, only certificates without policy errors are accepted.</remarks>
		protected internal bool FireOnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (OnValidateCertificate != null)
			{
				// A handler overrides the default check completely, so it can accept a certificate
				// that has policy errors. With several handlers, only the last one's result is
				// returned.
				return OnValidateCertificate(sender, certificate, chain, sslPolicyErrors);
			}
			
			// With no handler attached, a certificate is accepted only when the platform reports
			// no policy errors; a name mismatch or an untrusted chain rejects it.
			return sslPolicyErrors == SslPolicyErrors.None;
		}
		
		#endregion		

		/// <summary>
		/// Gets a value indicating whether this <see cref="BaseSocket"/> is connected.
		/// </summary>
		/// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
		public virtual bool Connected { get { return false; } }

		/// <summary>
		/// Gets a value indicating whether this <see cref="BaseSocket" /> supports the <see cref="StartTls" /> method.
		/// </summary>
		/// <value>
		///   <c>true</c> if StartTLS is supported; otherwise, <c>false</c>.
		/// </value>
		public virtual bool SupportsStartTls { get { return false; } }

		/// <summary>
		/// Gets a value indicating whether this <see cref="BaseSocket" /> supports the <see cref="StartCompression" /> method.
		/// </summary>
		/// <value>
		///   <c>true</c> if StartCompression is supported; otherwise, <c>false</c>.
		/// </value>
		public virtual bool SupportsCompression { get { return false; } }


		/// <summary>
		/// Connects using the specified connection details.
		/// </summary>
		public virtual void Connect()
		{

		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		public virtual void Disconnect()
		{			

		}

		/// <summary>
		/// Switches the socket into tls mode. Client mode.
		/// </summary>
		public virtual bool StartTls()
		{			
			// The base transport cannot switch to TLS; false tells the caller the upgrade did not
			// happen. Derived sockets that override this should also report SupportsStartTls as
			// true.
			return false;
		}

		/// <summary>
		/// Switches the socket into tls mode. Server mode.
		/// </summary>
		public virtual bool StartTlsAsServer(X509Certificate serverCertificate)
		{
			// Same as StartTls: the base class has no server-side TLS, so it always reports
			// failure.
			return false;
		}

		/// <summary>
		/// Switches the socket into compression mode.
		/// </summary>
		public virtual void StartCompression()
		{
			
		}

		/// <summary>
		/// Reset resets the Socket.
		/// </summary>
		public virtual void Reset()
		{

		}

		/// <summary>
		/// Sends the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public virtual string Send(string data)
		{
			// The base implementation sends nothing and returns null; only derived transports
			// produce a result.
			return null;
		}

		/// <summary>
		/// Sends the specified data.
		/// </summary>
		/// <param name="bData">The data.</param>
		public virtual string Send(byte[] bData)
		{
			return null;
		}

		/// <summary>
		/// Sends the specified element.
		/// </summary>
		/// <param name="el">The <see cref="XmppXElement"/> element.</param>
		public virtual string Send(XmppXElement el)
		{
			return null;
		}

	}
}
