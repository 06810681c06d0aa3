using Matrix.Xmpp.Disco;

namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// <see cref="Info"/> is used to get the identities and features of an entity (disco#info).
    /// </summary>
    public class DiscoInfoIq : Iq
    {
        public DiscoInfoIq()
        {
            // Like DiscoItemsIq: each request gets an id and an empty disco#info child.
            GenerateId();
            Info = new Disco.Info();
        }

        /// <summary>
        /// Gets or sets the disco#info element.
        /// </summary>
        public Disco.Info Info
        {
            get { return Element<Disco.Info>(); }
            set { Replace<Disco.Info>(value); }
        }
    }
}
