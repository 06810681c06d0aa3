/*
 * Keeps PendingAck entries in two tables, one keyed by stanza id and one by Jid, and removes
 * entries by either key or clears both. Both Remove overloads and Clear take the lock on syncRoot.
 */
using System.Collections.Generic;

using Matrix.Xmpp;
using Matrix.Xml;
using Matrix.Xmpp.Client;

namespace Matrix
{
  public class StanzaFilter
  {
    internal Dictionary<string, PendingAck> idCallbacks = new Dictionary<string, PendingAck>();

    // Callbacks keyed by jid
    internal Dictionary<Jid, PendingAck> jidCallbacks = new Dictionary<Jid, PendingAck>();

    /// <summary>
    /// Clear holds it across both tables, so another holder never sees one table cleared and the
    /// other not.
    /// </summary>
    internal object syncRoot = new object();

    internal XmppClient client;

    public StanzaFilter()
    {
    }

    public void Remove(Jid jid)
    {
      lock (this.syncRoot)
      {
        if (jidCallbacks.ContainsKey(jid))
          jidCallbacks.Remove(jid);
      }
    }

    public void Remove(string id)
    {
      lock (this.syncRoot)
      {
        if (idCallbacks.ContainsKey(id))
          idCallbacks.Remove(id);
      }
    }

    public void Clear()
    {
      lock (this.syncRoot)
      {
        this.idCallbacks.Clear();
        this.jidCallbacks.Clear();
      }
    }
  }
}
