/*
 * Carries a Jid, Sid and Rid as event data.
 */
using Matrix.Xml;
using Matrix;
using System;

namespace Matrix.Net
{
  public class PrebindEventArgs : EventArgs
  {
    public Jid Jid { get; set; }
    public string Sid { get; set; }
    public long Rid { get; set; }
  }
}
