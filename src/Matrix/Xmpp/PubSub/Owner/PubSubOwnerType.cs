namespace Matrix.Xmpp.PubSub.Owner
{
    /// <summary>
    /// Which request an owner PubSub element holds: its one child.
    /// </summary>
    public enum PubSubOwnerType
    {
        None,
        Configure,
        Subscriptions,
        Affiliations,
        Delete,
        Purge
    }
}
