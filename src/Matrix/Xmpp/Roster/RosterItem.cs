namespace Matrix.Xmpp.Roster
{
    /// <summary>
    /// A contact of a roster.
    /// </summary>
    public class RosterItem : Matrix.Xmpp.Base.RosterItem
    {
    }
}
