/*
 * Event data that carries an Iq stanza to handlers; the Iq can be replaced through the settable
 * property, and a second constructor also passes a state object to the base.
 */
using System;
using Matrix.Xmpp.Client;
using Matrix.Xml;

namespace Matrix.Xmpp.Component
{
    public class IqEventArgs : EventArgs
    {
        private Iq iq = null;

        public IqEventArgs(Iq iq)
        {
            this.iq = iq;
        }

        public IqEventArgs(Iq iq, object state) : base(state)
        {
            this.iq = iq;
        }

        public Iq Iq
        {
            get
            {
                return iq;
            }
            set
            {
                iq = value;
            }
        }        
    }
}
