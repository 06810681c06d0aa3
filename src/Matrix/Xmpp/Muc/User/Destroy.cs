using Matrix.Xmpp.Base;

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>
    /// Tells the occupants that a room is destroyed; the jid is the room to go to instead.
    /// </summary>
    public class Destroy : XmppXElementWithJidAttribute
    {
        public string Reason
        {
            get { return GetTag("reason"); }
            set { SetTag("reason", value); }
        }
    }
}
