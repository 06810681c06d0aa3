namespace Matrix.Xmpp.Muc
{
    /// <summary>
    /// The role of an occupant in a room (XEP-0045); written in lower case.
    /// </summary>
    public enum Role
    {
        None,
        Visitor,
        Participant,
        Moderator
    }
}
