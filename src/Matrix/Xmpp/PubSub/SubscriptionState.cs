namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// The state of a pubsub subscription; written in lower case.
    /// </summary>
    public enum SubscriptionState
    {
        None,
        Pending,
        Unconfigured,
        Subscribed
    }
}
