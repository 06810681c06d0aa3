namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// An iq that carries a resource bind request or its result.
    /// </summary>
    public class BindIq : Iq
    {
        public BindIq()
        {
            GenerateId();
            Bind = new Matrix.Xmpp.Bind.Bind();
        }

        public Matrix.Xmpp.Bind.Bind Bind
        {
            get { return Element<Matrix.Xmpp.Bind.Bind>(); }
            set { Replace(value); }
        }
    }
}
