using System.Collections.Generic;
using Matrix.Xml;

namespace Matrix.Xmpp.Roster
{
    /// <summary>
    /// A roster query: the items of a roster and its version.
    /// </summary>
    public class Roster : XmppXElement
    {
        public IEnumerable<RosterItem> GetRoster()
        {
            return Elements<RosterItem>();
        }

        public void AddRosterItem(RosterItem item)
        {
            Add(item);
        }

        /// <summary>
        /// The roster version; null when the roster carries none.
        /// </summary>
        public string Version
        {
            get { return GetAttribute("ver"); }
            set { SetAttribute("ver", value); }
        }
    }
}
