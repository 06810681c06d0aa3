namespace Matrix.Xmpp.Roster
{
    /// <summary>
    /// A roster item and the version of the roster it came with.
    /// </summary>
    public class RosterEventArgs : Matrix.EventArgs
    {
        public RosterEventArgs(RosterItem rosterItem)
        {
            RosterItem = rosterItem;
        }

        public RosterItem RosterItem { get; set; }

        public string Version { get; set; }
    }
}
