using System;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Base of the proxy connectors (Matrix.Net.Proxy): connects a socket to the proxy, then runs the
/// subclass's handshake on it, so that the socket ends up tunnelled to the target host.
/// </summary>
internal abstract class SocketTransportBase
{
	private System.Net.Sockets.Socket socket;

	// The proxy user name; the subclasses pass it as the second constructor argument.
	private string user;

	private Connection connection;

	private byte[] pendingBytes;

	private int pendingLength;

	protected ConnectionCallback callback;

	public SocketTransportBase(System.Net.Sockets.Socket socket, string user)
	{
		SetSocket(socket);
		SetUser(user);
	}

	protected byte[] EncodeLengthPrefix(int length)
	{
		byte[] result = new byte[2];
		// Two-byte big-endian length; only 0 to 65535 fit, since larger values are truncated.
		// Example: 300 gives 1, 44.
		result[0] = (byte)(length / 256);
		result[1] = (byte)(length % 256);
		return result;
	}

	protected byte[] ReceiveExactly(int count)
	{
		// A non-positive count is rejected before any receive call.
		if (count <= 0)
		{
			throw new ArgumentException();
		}
		byte[] array = new byte[count];
		int received = 0;
		while (received != count)
		{
			// Reads repeat until exactly count bytes arrive, since one Receive may return fewer.
			int read = GetSocket().Receive(array, received, count - received, SocketFlags.None);
			// Receive returning 0 means the peer closed, reported as a connection reset instead of
			// looping forever.
			if (read == 0)
			{
				throw new SocketException((int)SocketError.ConnectionReset);
			}
			received += read;
		}
		return array;
	}

	/// <summary>
	/// Sends all of the parts, one after the other, as one buffer.
	/// </summary>
	protected void Send(params byte[][] parts)
	{
		int length = 0;
		foreach (byte[] part in parts)
		{
			length += part.Length;
		}
		byte[] buffer = new byte[length];
		int offset = 0;
		foreach (byte[] part in parts)
		{
			Buffer.BlockCopy(part, 0, buffer, offset, part.Length);
			offset += part.Length;
		}
		GetSocket().Send(buffer);
	}

	protected System.Net.Sockets.Socket GetSocket()
	{
		return socket;
	}

	protected void SetSocket(System.Net.Sockets.Socket value)
	{
		// The socket must never be null; the constructor relies on this check.
		if (value == null)
		{
			throw new ArgumentNullException();
		}
		socket = value;
	}

	protected string GetUser()
	{
		return user;
	}

	protected void SetUser(string value)
	{
		user = value;
	}

	protected Connection GetConnection()
	{
		return connection;
	}

	protected void SetConnection(Connection value)
	{
		connection = value;
	}

	protected byte[] GetPendingBytes()
	{
		return pendingBytes;
	}

	protected void SetPendingBytes(byte[] value)
	{
		pendingBytes = value;
	}

	protected int GetPendingLength()
	{
		return pendingLength;
	}

	protected void SetPendingLength(int value)
	{
		pendingLength = value;
	}

	/// <summary>
	/// Runs the handshake that asks the proxy for a tunnel to host and port, on a socket that is
	/// already connected to the proxy. Blocks; throws a ProxyException when the proxy refuses.
	/// </summary>
	public abstract void ConnectHost(string host, int port);

	/// <summary>
	/// As ConnectHost, for a target given by its address.
	/// </summary>
	public abstract void ConnectEndPoint(IPEndPoint endPoint);

	/// <summary>
	/// Connects the socket to the proxy at proxyEndPoint and asks it for a tunnel to endPoint, in
	/// the background. The callback gets null once the tunnel stands, or the error.
	/// </summary>
	public Connection Connect(IPEndPoint endPoint, ConnectionCallback connectionCallback, IPEndPoint proxyEndPoint)
	{
		return BeginConnect(connectionCallback, proxyEndPoint, delegate { ConnectEndPoint(endPoint); });
	}

	/// <summary>
	/// As the other Connect, for a target given by host name (or address text) and port.
	/// </summary>
	public Connection Connect(string host, int port, ConnectionCallback connectionCallback, IPEndPoint proxyEndPoint)
	{
		return BeginConnect(connectionCallback, proxyEndPoint, delegate { ConnectHost(host, port); });
	}

	private Connection BeginConnect(ConnectionCallback connectionCallback, IPEndPoint proxyEndPoint, Action handshake)
	{
		if (connectionCallback == null || proxyEndPoint == null)
		{
			throw new ArgumentNullException();
		}
		callback = connectionCallback;
		SetConnection(new Connection());
		try
		{
			GetSocket().BeginConnect(proxyEndPoint, EndConnect, handshake);
		}
		catch (Exception ex)
		{
			Complete(ex);
		}
		return GetConnection();
	}

	private void EndConnect(IAsyncResult asyncResult)
	{
		Exception error = null;
		try
		{
			GetSocket().EndConnect(asyncResult);
			// The handshake runs on this thread, and so does the callback after it.
			((Action)asyncResult.AsyncState)();
		}
		catch (Exception ex)
		{
			error = ex;
		}
		// Outside the try, so that a failure in the callback is not reported as a second result.
		Complete(error);
	}

	private void Complete(Exception error)
	{
		GetConnection().Complete(error);
		callback(error);
	}
}
