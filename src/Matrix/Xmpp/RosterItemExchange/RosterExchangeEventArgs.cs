namespace Matrix.Xmpp.RosterItemExchange
{
    /// <summary>
    /// The roster items a contact sent.
    /// </summary>
    public class RosterExchangeEventArgs : Matrix.EventArgs
    {
        public RosterExchangeEventArgs(Exchange exchange)
        {
            Exchange = exchange;
        }

        public Exchange Exchange { get; set; }
    }
}
