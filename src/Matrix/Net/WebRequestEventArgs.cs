/*
 * Event data holding a WebRequest that only internal code can set, through SetWebRequest.
 */
namespace Matrix.Net
{
  using System;
  using System.Net;

  public class WebRequestEventArgs : EventArgs
  {
    /// <summary>
    /// Returns the WebResponse object associated with the event.
    /// </summary>
    public WebRequest WebRequest { get; private set; }

    internal void SetWebRequest(WebRequest webRequest)
    {
      this.WebRequest = webRequest;
    }
  }
}
