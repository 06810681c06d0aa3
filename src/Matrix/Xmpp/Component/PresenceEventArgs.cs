/*
 * Event data that wraps a Presence stanza for presence handlers; the wrapped presence is whatever
 * the constructor got, null included, and can be replaced later.
 */
using System;
using Matrix.Xmpp.Client;
using Matrix.Xml;

namespace Matrix.Xmpp.Component
{
    public class PresenceEventArgs : EventArgs
    {
        // Private instance fields
        private Presence presence = null;


        public PresenceEventArgs(Presence pres)
        {
            this.presence = pres;
        }

        // Public Instance properties
        public Presence Presence
        {
            get
            {
                return presence;
            }
            set
            {
                presence = value;
            }
        }
    }
}
