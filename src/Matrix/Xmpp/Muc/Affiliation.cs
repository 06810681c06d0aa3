namespace Matrix.Xmpp.Muc
{
    /// <summary>
    /// The lasting relation of a user to a room (XEP-0045); written in lower case.
    /// </summary>
    public enum Affiliation
    {
        None,
        Outcast,
        Member,
        Admin,
        Owner
    }
}
