namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// An iq carrying the privacy query (XEP-0016).
    /// </summary>
    public class PrivacyIq : Iq
    {
        public PrivacyIq()
        {
            // Replies reach their callbacks by id, so each request gets one.
            GenerateId();
            Privacy = new Matrix.Xmpp.Privacy.Privacy();
        }

        public Matrix.Xmpp.Privacy.Privacy Privacy
        {
            get { return Element<Matrix.Xmpp.Privacy.Privacy>(); }
            set { Replace<Matrix.Xmpp.Privacy.Privacy>(value); }
        }
    }
}
