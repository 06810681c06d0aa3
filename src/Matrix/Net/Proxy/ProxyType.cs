/*
 * Proxy kinds with implicit values 0 to 3; None is the default.
 */
namespace Matrix.Net.Proxy
{
	public enum ProxyType
	{
		None,
		Socks4,
		Socks5,
		HttpTunnel
	}
}
