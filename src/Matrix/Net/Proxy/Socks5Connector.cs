namespace Matrix.Net.Proxy
{
	using System.Net;
	using System.Net.Sockets;
	using System.Text;

	/// <summary>
	/// Tunnels through a SOCKS5 proxy (RFC 1928), without authentication or, when a user is given,
	/// with user name and password (RFC 1929). A host name goes to the proxy to resolve.
	/// </summary>
	internal sealed class Socks5Connector : SocketTransportBase
	{
		private readonly string password;

		public Socks5Connector(Socket socket, string user, string password) : base(socket, user)
		{
			this.password = password;
		}

		public override void ConnectHost(string host, int port)
		{
			IPAddress address;
			if (IPAddress.TryParse(host, out address))
			{
				ConnectEndPoint(new IPEndPoint(address, port));
				return;
			}
			byte[] name = Encoding.UTF8.GetBytes(host);
			if (name.Length == 0 || name.Length > 255)
			{
				throw new ProxyException("A SOCKS5 host name has 1 to 255 bytes");
			}
			// ATYP 3: a domain name, after its length byte.
			Request(new byte[] { 3, (byte)name.Length }, name, port);
		}

		public override void ConnectEndPoint(IPEndPoint endPoint)
		{
			// ATYP 1: IPv4, 4 bytes; ATYP 4: IPv6, 16 bytes.
			byte addressType = (byte)(endPoint.AddressFamily == AddressFamily.InterNetworkV6 ? 4 : 1);
			Request(new byte[] { addressType }, endPoint.Address.GetAddressBytes(), endPoint.Port);
		}

		private void Request(byte[] addressType, byte[] address, int port)
		{
			Authenticate();
			// VER 5, CMD 1 (connect), RSV 0, ATYP, DST.ADDR, DST.PORT.
			Send(new byte[] { 5, 1, 0 }, addressType, address, EncodeLengthPrefix(port));
			// Reply: VER 5, REP (0 when granted), RSV, ATYP, BND.ADDR, BND.PORT. The bound address is
			// read off too, so that none of the reply stays ahead of the tunnelled data.
			byte[] reply = ReceiveExactly(4);
			if (reply[0] != 5)
			{
				throw new ProxyException("Not a SOCKS5 reply");
			}
			if (reply[1] != 0)
			{
				throw new ProxyException(reply[1]);
			}
			switch (reply[3])
			{
				case 1:
					ReceiveExactly(4 + 2);
					break;
				case 3:
					ReceiveExactly(ReceiveExactly(1)[0] + 2);
					break;
				case 4:
					ReceiveExactly(16 + 2);
					break;
				default:
					throw new ProxyException("Not a SOCKS5 reply");
			}
		}

		private void Authenticate()
		{
			bool withPassword = !string.IsNullOrEmpty(GetUser());
			// VER 5, NMETHODS, METHODS: 0 (none) and, with a user, 2 (user name and password).
			Send(withPassword ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
			// Answer: VER 5, METHOD chosen (255: none of them).
			byte[] choice = ReceiveExactly(2);
			if (choice[0] != 5)
			{
				throw new ProxyException("Not a SOCKS5 reply");
			}
			if (choice[1] == 0)
			{
				return;
			}
			if (choice[1] != 2 || !withPassword)
			{
				throw new ProxyException("The SOCKS5 proxy accepts none of the offered authentication methods");
			}
			byte[] name = Encoding.UTF8.GetBytes(GetUser());
			byte[] secret = Encoding.UTF8.GetBytes(password ?? string.Empty);
			if (name.Length > 255 || secret.Length > 255)
			{
				throw new ProxyException("A SOCKS5 user name or password has at most 255 bytes");
			}
			// RFC 1929: VER 1, ULEN, UNAME, PLEN, PASSWD; the answer is VER 1, STATUS (0: accepted).
			Send(new byte[] { 1, (byte)name.Length }, name, new byte[] { (byte)secret.Length }, secret);
			byte[] status = ReceiveExactly(2);
			if (status[1] != 0)
			{
				throw new ProxyException("The SOCKS5 proxy refused the user name or password");
			}
		}
	}
}
