/*
 * Iq event data that also carries a disco result: each constructor fills either Items or Info and
 * leaves the other null, so handlers check which one is set.
 */
using Matrix.Xmpp.Client;

namespace Matrix.Xmpp.Disco
{
    public class DiscoIqEventArgs : IqEventArgs
    {
        private Info info = null;
        private Items items = null;


        public DiscoIqEventArgs(Iq iq, Items items) : base(iq)
        {            
            this.items = items;
        }


        public DiscoIqEventArgs(Iq iq, Info info) : base(iq)
        {
            this.info = info;
        }


        public Info Info
        {
            get
            {
                return info;
            }
        }

        public Items Items
        {
            get
            {
                return items;
            }
        }		
    }
}
