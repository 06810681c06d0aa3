using Matrix.Xml;

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>
    /// A mediated invitation: to the invitee when sent to the room, from the inviter when the room
    /// passes it on.
    /// </summary>
    public class Invite : Matrix.Xmpp.Base.XmppXElementWithAddress
    {
        public Invite() { }

        public Invite(Jid to) : this()
        {
            To = to;
        }

        public string Reason
        {
            get { return GetTag("reason"); }
            set { SetTag("reason", value); }
        }

        public Continue Continue
        {
            get { return Element<Continue>(); }
            set { Replace(value); }
        }
    }
}
