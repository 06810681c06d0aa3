/*
 * Event data for socket traffic: a byte buffer with offset and length, and the Id that
 * ClientSocket.Send returns for a write. It also has internal slots for a parsed element and for
 * stanza Ids.
 */
namespace Matrix.Net
{
  using System;
  using Matrix.Xml;
  using System.Collections.Generic;

  public class SocketEventArgs : EventArgs
  {
    #region << Constructors >>

    /// <summary>
    /// ClientSocket.Send uses this constructor and sets only Data and Id, so Offset and Length stay
    /// 0 there.
    /// </summary>
    public SocketEventArgs()
    {
    }

    /// <summary>
    /// The array reference is stored as given, not copied; Offset and Length mark the part to use.
    /// </summary>
    internal SocketEventArgs(byte[] data, int offset, int length)
    {
      this.Data = data;
      this.Offset = offset;
      this.Length = length;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The lowlevel data from the socket.
    /// </summary>
    public byte[] Data { get; set; }

    /// <summary>
    /// The offset in the data buffer.
    /// </summary>

    public int Offset { get; set; }

    /// <summary>
    /// The length of the buffer.
    /// </summary>
    public int Length { get; set; }

    private XmppXElement xmppXElement;

    internal XmppXElement GetXmppElement()
    {
      return this.xmppXElement;
    }

    internal void SetXmppElement(XmppXElement element)
    {
      this.xmppXElement = element;
    }

    /// <summary>
    /// The unique send Id of the send operation that triggered this event.
    /// The caller of the Send method can determine the return value which can then
    /// be compared with the Id from the SocketEventArgs class.
    /// </summary>
    public string Id { get; set; }

    private readonly List<string> stanzaIds = new List<string>();

    /// <summary>
    /// Returns the live list rather than a copy, so callers add Ids to it directly.
    /// </summary>
    internal List<string> GetStanzaIds()
    {
      return this.stanzaIds;
    }

    #endregion

  }
}
