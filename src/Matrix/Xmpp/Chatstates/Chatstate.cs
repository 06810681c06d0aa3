namespace Matrix.Xmpp.Chatstates
{
    /// <summary>
    /// The chat states; each element is named after its member in lower case.
    /// </summary>
    public enum Chatstate
    {
        Active,
        Composing,
        Gone,
        Inactive,
        Paused
    }
}
