using Matrix.Xml;

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>
    /// A declined invitation: to the inviter when sent to the room, from the invitee when the room
    /// passes it on.
    /// </summary>
    public class Decline : Matrix.Xmpp.Base.XmppXElementWithAddress
    {
        public string Reason
        {
            get { return GetTag("reason"); }
            set { SetTag("reason", value); }
        }
    }
}
