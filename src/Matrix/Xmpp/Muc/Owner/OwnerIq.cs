namespace Matrix.Xmpp.Muc.Owner
{
    /// <summary>
    /// An iq carrying an owner query, with a generated id.
    /// </summary>
    public class OwnerIq : Client.Iq
    {
        public OwnerIq()
        {
            GenerateId();
            OwnerQuery = new OwnerQuery();
        }

        public OwnerQuery OwnerQuery
        {
            get { return Element<OwnerQuery>(); }
            set { Replace(value); }
        }
    }
}
