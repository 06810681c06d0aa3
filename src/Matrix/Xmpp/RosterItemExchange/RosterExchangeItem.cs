namespace Matrix.Xmpp.RosterItemExchange
{
    /// <summary>
    /// A contact offered to another entity (XEP-0144): its jid, name and groups.
    /// </summary>
    public class RosterExchangeItem : Matrix.Xmpp.Base.RosterItem
    {
    }
}
