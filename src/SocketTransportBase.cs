using System;
using System.Net;
using System.Net.Sockets;

internal abstract class SocketTransportBase
{
	private System.Net.Sockets.Socket socket;

	private string remoteHost;

	private Connection connection;

	private byte[] pendingBytes;

	private int pendingLength;

	protected ConnectionCallback callback;

	public SocketTransportBase(System.Net.Sockets.Socket socket, string remoteHost)
	{
		SetSocket(socket);
		SetRemoteHost(remoteHost);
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

	protected string GetRemoteHost()
	{
		return remoteHost;
	}

	protected void SetRemoteHost(string value)
	{
		remoteHost = value;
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

	public abstract void ConnectHost(string host, int port);

	public abstract void ConnectEndPoint(IPEndPoint endPoint);

	/// <summary>
	/// Subclasses open a session through the intermediate server, optionally binding a local end
	/// point, and report through the callback.
	/// </summary>
	public abstract Connection OpenSession(IPEndPoint endPoint, ConnectionCallback connectionCallback, IPEndPoint localEndPoint);

	public abstract Connection OpenSessionToHost(string host, int port, ConnectionCallback connectionCallback, IPEndPoint localEndPoint);
}
