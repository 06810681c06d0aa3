namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// The affiliation of an entity with a node; written in lower case.
    /// </summary>
    public enum AffiliationType
    {
        None,
        Owner,
        Publisher,
        Member,
        Outcast
    }
}
