/*
 * Server encryption modes numbered 0 to 2; None is the zero default.
 */
namespace Matrix.Net.Server
{
	public enum SslMode
	{
		None,
		SSL,
		TLS
	}
}
