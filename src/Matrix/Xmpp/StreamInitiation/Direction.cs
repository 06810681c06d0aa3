namespace Matrix.Xmpp.StreamInitiation
{
    /// <summary>
    /// Whether a file transfer comes from the peer or goes to it.
    /// </summary>
    public enum Direction
    {
        Incoming,
        Outgoing
    }
}
