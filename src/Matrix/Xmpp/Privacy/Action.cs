namespace Matrix.Xmpp.Privacy
{
    /// <summary>
    /// What a privacy rule does with the stanzas it matches. Written in lower case.
    /// </summary>
    public enum Action
    {
        Allow,
        Deny
    }
}
