/*
 * Signals a proxy that refused the tunnel or broke its protocol. The exception carries either a
 * text message or a numeric reply code that is turned into text.
 */
namespace Matrix.Net.Proxy
{
  using System;

  /// <summary>
  /// A proxy refused the tunnel, or answered outside its protocol.
  /// </summary>
  public class ProxyException : Exception
  {
    public ProxyException(string message) : base(message)
    {
    }

    /// <summary>
    /// For a reply code of the proxy: 0 to 8 as in a SOCKS5 reply, 90 to 93 as in a SOCKS4 reply.
    /// </summary>
    public ProxyException(int errorCode) : base(GetErrorMessage(errorCode))
    {
    }

    /// <summary>
    /// Codes 0 to 8 and 90 to 93 each map to a fixed text, so 91, for example, gives "Request
    /// rejected or failed". Any other number, such as 42, falls back to "Unknown internal error".
    /// </summary>
    internal static string GetErrorMessage(int errorCode)
    {
      switch (errorCode)
      {
        case 0:
          return "Request granted";
        case 1:
          return "General SOCKS server failure";
        case 2:
          return "Connection not allowed by ruleset";
        case 3:
          return "Network unreachable";
        case 4:
          return "Host unreachable";
        case 5:
          return "Connection refused";
        case 6:
          return "TTL expired";
        case 7:
          return "Command not supported";
        case 8:
          return "Address type not supported";
        case 90:
          return "Request granted";
        case 91:
          return "Request rejected or failed";
        case 92:
          return "Request rejected: the SOCKS server cannot reach identd on the client";
        case 93:
          return "Request rejected: identd reports a different user id";
      }
      return "Unknown internal error";
    }
  }
}
