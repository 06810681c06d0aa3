namespace Matrix.Xmpp.Privacy
{
    /// <summary>
    /// What a privacy rule matches; None (no type attribute) matches every sender. Written in
    /// lower case.
    /// </summary>
    public enum Type
    {
        None,
        Jid,
        Group,
        Subscription
    }
}
