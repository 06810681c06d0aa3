using System.Collections.Generic;
using Matrix.Xml;

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>
    /// What a room says about an occupant (item and status codes), and the invitations, declines
    /// and destruction notices that pass through a room.
    /// </summary>
    public class X : XmppXElement
    {
        public IEnumerable<Invite> GetInvites()
        {
            return Elements<Invite>();
        }

        public void AddInvite(Invite invite)
        {
            Add(invite);
        }

        public Decline Decline
        {
            get { return Element<Decline>(); }
            set { Replace(value); }
        }

        public Item Item
        {
            get { return Element<Item>(); }
            set { Replace(value); }
        }

        public IEnumerable<Status> GetStatuses()
        {
            return Elements<Status>();
        }

        public void AddStatus(Status status)
        {
            Add(status);
        }

        /// <summary>The room's password, given with an invitation.</summary>
        public string Password
        {
            get { return GetTag("password"); }
            set { SetTag("password", value); }
        }

        public Destroy Destroy
        {
            get { return Element<Destroy>(); }
            set { Replace(value); }
        }
    }
}
