/*
 * Routes incoming presence stanzas to callbacks registered per Jid, without stopping any presence
 * from reaching other handlers. The constructor subscribes to the client's OnPresence event. Add
 * stores a handler, a comparer and a state object under a Jid, and every incoming presence is
 * checked against all stored Jids. Registration and dispatch both lock syncRoot, so Add calls from
 * other threads wait until a dispatch ends.
 */
using System;
using System.Collections.Generic;
using Matrix;
using Matrix.Xmpp.Client;
using Matrix.Xmpp;
using Matrix.Xml;
using System.Collections;

namespace Matrix
{
  /// <summary>
  /// This class is an transmission filter for presences. It's 
  /// primary use is so you can temporarily ignore certain presence stanzas.
  /// An example of where this comes in handy is in a MUC room where it usually
  /// isn't appropriate to simply load all the users presences, but instead
  /// filter them and load them in as needed. This class does not limit presences
  /// from occuring, instead it provides a way to ignore them all except the ones
  /// you want.
  /// </summary>
  public class PresenceFilter : StanzaFilter
  {
    public PresenceFilter(XmppClient con)
      : base()
    {
      this.client = con;

      // From here on, every presence the client raises passes through OnPresenceEvent.
      this.client.OnPresence += new EventHandler<PresenceEventArgs>(OnPresenceEvent);
    }

    void OnPresenceEvent(object sender, PresenceEventArgs e)
    {
      if (e.Presence == null)
        return;

      // Handlers run inside the lock, which is reentrant, so a handler may call Add on the same
      // thread.
      lock (this.syncRoot)
      {
        // Keys and Values are copied into parallel arrays, which relies on both enumerating in the
        // same order. The copy also lets a handler call Add without disturbing the loop.
        PendingAck[] entries = new PendingAck[this.jidCallbacks.Count];
        Jid[] jids = new Jid[this.jidCallbacks.Count];

        this.jidCallbacks.Values.CopyTo(entries, 0);
        this.jidCallbacks.Keys.CopyTo(jids, 0);

        for (int i = 0; i < entries.Length; i++)
        {
          // Each entry's own comparer decides the match, with 0 meaning equal. One presence can
          // reach several callbacks, and each gets new event args carrying its own State.
          if (entries[i].Comparer.Compare(jids[i], e.Presence.From) == 0)
          {
            // From comparison successfull
            entries[i].PresenceHandler(this, new PresenceEventArgs(e.Presence) { State = entries[i].State });
          }
        }
      }
    }

    /// <summary>
    /// Add an presence info to the filter.
    /// </summary>
    /// <param name="jid">The jid to filter.</param>
    /// <param name="comparer">The comparer used to match the jid.</param>
    /// <param name="eh">The callback to be called when the presence is matched.</param>
    /// <returns>True when the filter was added, false if not.</returns>
    public bool Add(Jid jid, IComparer<Jid> comparer, EventHandler<PresenceEventArgs> eh)
    {
      // Registers with a null state object.
      return this.Add(jid, comparer, eh, null);
    }

    /// <summary>
    /// Add an presence info to the filter.
    /// </summary>
    /// <param name="jid">The jid to filter.</param>
    /// <param name="comparer">The comparer used to match the jid.</param>
    /// <param name="eh">The callback to be called when the presence is matched.</param>
    /// <param name="state">The user defined data object passed in the callback.</param>
    /// <returns>True when the filter was added, false if not.</returns>
    public bool Add(Jid jid, IComparer<Jid> comparer, EventHandler<PresenceEventArgs> eh, object state)
    {
      lock (this.syncRoot)
      {
        // A Jid that is already registered is rejected with false, and its first registration
        // stays in place.
        if (this.jidCallbacks.ContainsKey(jid))
          return false;

        PendingAck pending = new PendingAck();
        pending.PresenceHandler = eh;
        pending.Comparer = comparer;
        pending.State = state;

        this.jidCallbacks.Add(jid, pending);

        return true;
      } // lock
    }
  }
}
