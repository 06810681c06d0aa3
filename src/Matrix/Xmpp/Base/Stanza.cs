namespace Matrix.Xmpp.Base
{
    /// <summary>
    /// The base of iq, message and presence.
    /// </summary>
    public abstract class Stanza : XmppXElementWithAddressAndId
    {
    }
}
