namespace Matrix.Xmpp.Roster
{
    /// <summary>
    /// The subscription state of a roster item; Remove asks the server to delete the item.
    /// Written in lower case on the wire.
    /// </summary>
    public enum Subscription
    {
        None,
        To,
        From,
        Both,
        Remove
    }
}
