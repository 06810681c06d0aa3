namespace Matrix.Net.Proxy
{
	using System;
	using System.Globalization;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;

	/// <summary>
	/// Tunnels through an HTTP proxy with CONNECT, with Basic proxy authentication when a user is
	/// given.
	/// </summary>
	internal sealed class HttpTunnelConnector : SocketTransportBase
	{
		// Longest answer header taken from the proxy.
		private const int MaxHeaderLength = 8192;

		private readonly string password;

		public HttpTunnelConnector(Socket socket, string user, string password) : base(socket, user)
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
			Request(host + ":" + port.ToString(CultureInfo.InvariantCulture));
		}

		public override void ConnectEndPoint(IPEndPoint endPoint)
		{
			string address = endPoint.Address.ToString();
			if (endPoint.AddressFamily == AddressFamily.InterNetworkV6)
			{
				address = "[" + address + "]";
			}
			Request(address + ":" + endPoint.Port.ToString(CultureInfo.InvariantCulture));
		}

		private void Request(string authority)
		{
			StringBuilder request = new StringBuilder();
			request.Append("CONNECT ").Append(authority).Append(" HTTP/1.1\r\n");
			request.Append("Host: ").Append(authority).Append("\r\n");
			if (!string.IsNullOrEmpty(GetUser()))
			{
				string credentials = GetUser() + ":" + (password ?? string.Empty);
				request.Append("Proxy-Authorization: Basic ");
				request.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials))).Append("\r\n");
			}
			request.Append("\r\n");
			Send(Encoding.UTF8.GetBytes(request.ToString()));

			// Status line: HTTP-version SP status-code SP reason-phrase; any 2xx opens the tunnel.
			string header = ReceiveHeader();
			string statusLine = header.Substring(0, header.IndexOf('\n')).TrimEnd('\r');
			string[] parts = statusLine.Split(new char[] { ' ' }, 3);
			int status;
			if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.Ordinal) || parts[1].Length != 3
				|| !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out status))
			{
				throw new ProxyException("Not an HTTP answer");
			}
			if (status < 200 || status > 299)
			{
				throw new ProxyException("The HTTP proxy refused the tunnel: " + statusLine.Substring(parts[0].Length + 1));
			}
		}

		/// <summary>
		/// Receives the answer's status line and header fields, up to and with the blank line, into
		/// the pending bytes; one byte at a time, so that nothing of the tunnelled data is taken.
		/// </summary>
		private string ReceiveHeader()
		{
			SetPendingBytes(new byte[MaxHeaderLength]);
			SetPendingLength(0);
			while (!EndsWithBlankLine(GetPendingBytes(), GetPendingLength()))
			{
				if (GetPendingLength() == MaxHeaderLength)
				{
					throw new ProxyException("The HTTP proxy's answer header is too long");
				}
				GetPendingBytes()[GetPendingLength()] = ReceiveExactly(1)[0];
				SetPendingLength(GetPendingLength() + 1);
			}
			return Encoding.ASCII.GetString(GetPendingBytes(), 0, GetPendingLength());
		}

		// A line feed, an optional carriage return, a line feed: the empty line after the header.
		private static bool EndsWithBlankLine(byte[] bytes, int length)
		{
			return (length >= 2 && bytes[length - 1] == '\n' && bytes[length - 2] == '\n')
				|| (length >= 3 && bytes[length - 1] == '\n' && bytes[length - 2] == '\r' && bytes[length - 3] == '\n');
		}
	}
}
