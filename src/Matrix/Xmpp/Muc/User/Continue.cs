using Matrix.Xml;

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>
    /// Asks the invitee to continue the one-to-one conversation of thread in the room.
    /// </summary>
    public class Continue : XmppXElement
    {
        public Continue() { }

        public Continue(string thread) : this()
        {
            Thread = thread;
        }

        public string Thread
        {
            get { return GetAttribute("thread"); }
            set { SetAttribute("thread", value); }
        }
    }
}
