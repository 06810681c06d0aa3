namespace Matrix.Xmpp.IBB
{
    /// <summary>
    /// The stanza that carries the data blocks of an in-band bytestream; written in lower case.
    /// </summary>
    public enum StanzaType
    {
        Iq,
        Message
    }
}
