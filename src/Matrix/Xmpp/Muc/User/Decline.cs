using Matrix.Xml;

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>
    /// A declined invitation: to the inviter when sent to the room, from the invitee when the room
    /// passes it on.
    /// </summary>
    public class Decline : XmppXElement
    {
        public Jid To
        {
            get { return GetAttributeJid("to"); }
            set { SetAttribute("to", value); }
        }

        public Jid From
        {
            get { return GetAttributeJid("from"); }
            set { SetAttribute("from", value); }
        }

        public string Reason
        {
            get { return GetTag("reason"); }
            set { SetTag("reason", value); }
        }
    }
}
