using Matrix.Xml;

namespace Matrix.Xmpp.Muc.Owner
{
    /// <summary>
    /// The owner query of a room: its configuration form, or the request to destroy it.
    /// </summary>
    public class OwnerQuery : XmppXElement
    {
        public Matrix.Xmpp.XData.Data XData
        {
            get { return Element<Matrix.Xmpp.XData.Data>(); }
            set { Replace(value); }
        }

        public Destroy Destroy
        {
            get { return Element<Destroy>(); }
        }
    }
}
