namespace Matrix.Net.Proxy
{
  using System;

  public class ProxyException : Exception
  {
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
          return "Service unavailable";
        case 7:
          return "TTL expired";
        case 8:
          return "TTL unknown";
      }
      return "Unknown internal error";
    }
  }
}
