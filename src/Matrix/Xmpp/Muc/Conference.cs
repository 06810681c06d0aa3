using Matrix.Xmpp.Base;

namespace Matrix.Xmpp.Muc
{
    /// <summary>
    /// A direct invitation (XEP-0249) to the room in its jid.
    /// </summary>
    public class Conference : XmppXElementWithJidAttribute
    {
        public Conference() { }

        public Conference(Jid room) : this()
        {
            Jid = room;
        }

        public string Reason
        {
            get { return GetAttribute("reason"); }
            set { SetAttribute("reason", value); }
        }

        public string Password
        {
            get { return GetAttribute("password"); }
            set { SetAttribute("password", value); }
        }
    }
}
