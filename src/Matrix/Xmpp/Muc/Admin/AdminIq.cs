namespace Matrix.Xmpp.Muc.Admin
{
    /// <summary>
    /// An iq carrying an admin query, with a generated id.
    /// </summary>
    public class AdminIq : Client.Iq
    {
        public AdminIq()
        {
            GenerateId();
            AdminQuery = new AdminQuery();
        }

        public AdminQuery AdminQuery
        {
            get { return Element<AdminQuery>(); }
            set { Replace(value); }
        }
    }
}
