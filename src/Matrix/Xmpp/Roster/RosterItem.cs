namespace Matrix.Xmpp.Roster
{
    /// <summary>
    /// A contact of a roster.
    /// </summary>
    public class RosterItem : Matrix.Xmpp.Base.RosterItem
    {
        /// <summary>
        /// None when the item carries no subscription attribute.
        /// </summary>
        public Subscription Subscription
        {
            get { return GetAttributeEnum<Subscription>("subscription"); }
            set { SetAttribute("subscription", value.ToString().ToLower()); }
        }
    }
}
