using System;

namespace Matrix.Xmpp.Privacy
{
    /// <summary>
    /// The stanza kinds a privacy rule covers; All (no kind named) covers every stanza.
    /// </summary>
    [Flags]
    public enum Stanza
    {
        All = 0,
        Message = 1,
        Iq = 2,
        IncomingPresence = 4,
        OutgoingPresence = 8
    }
}
