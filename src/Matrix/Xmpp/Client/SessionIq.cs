namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// An iq that carries a session request.
    /// </summary>
    public class SessionIq : Iq
    {
        public SessionIq(IqType type)
        {
            GenerateId();
            Type = type;
            Add(new Matrix.Xmpp.Session.Session());
        }
    }
}
