namespace Matrix.Net.Proxy
{
	using System.Net;
	using System.Net.Sockets;
	using System.Text;

	/// <summary>
	/// Tunnels through a SOCKS4 proxy; through SOCKS4a when the target is a host name, which the
	/// proxy then resolves.
	/// </summary>
	internal sealed class Socks4Connector : SocketTransportBase
	{
		public Socks4Connector(Socket socket, string user) : base(socket, user)
		{
		}

		public override void ConnectHost(string host, int port)
		{
			IPAddress address;
			if (IPAddress.TryParse(host, out address))
			{
				ConnectEndPoint(new IPEndPoint(address, port));
				return;
			}
			// SOCKS4a: the address 0.0.0.x (x not 0) says that the host name follows the user id.
			Request(port, new byte[] { 0, 0, 0, 1 }, Terminated(host));
		}

		public override void ConnectEndPoint(IPEndPoint endPoint)
		{
			if (endPoint.AddressFamily != AddressFamily.InterNetwork)
			{
				throw new ProxyException("SOCKS4 reaches IPv4 addresses only");
			}
			Request(endPoint.Port, endPoint.Address.GetAddressBytes(), new byte[0]);
		}

		private void Request(int port, byte[] address, byte[] hostName)
		{
			// VN 4, CD 1 (connect), DSTPORT, DSTIP, USERID and NUL, then for SOCKS4a the host name and NUL.
			Send(new byte[] { 4, 1 }, EncodeLengthPrefix(port), address, Terminated(GetUser()), hostName);
			// Reply: VN 0 (some proxies send 4), CD 90 when granted, then DSTPORT and DSTIP, unused here.
			byte[] reply = ReceiveExactly(8);
			if (reply[0] != 0 && reply[0] != 4)
			{
				throw new ProxyException("Not a SOCKS4 reply");
			}
			if (reply[1] != 90)
			{
				throw new ProxyException(reply[1]);
			}
		}

		private static byte[] Terminated(string text)
		{
			return Encoding.UTF8.GetBytes((text ?? string.Empty) + "\0");
		}
	}
}
