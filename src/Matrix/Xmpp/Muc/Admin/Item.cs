using Matrix.Xmpp.Base;

namespace Matrix.Xmpp.Muc.Admin
{
    /// <summary>
    /// A user in an admin request or list: by jid or nickname, with a role or an affiliation.
    /// </summary>
    public class Item : XmppXElementWithJidAttribute
    {
        public Item() { }

        public Item(Affiliation affiliation) : this()
        {
            Affiliation = affiliation;
        }

        public Item(Role role) : this()
        {
            Role = role;
        }

        /// <summary>None when the item names no role.</summary>
        public Role Role
        {
            get { return GetAttributeEnum<Role>("role"); }
            set { SetAttribute("role", value.ToString().ToLower()); }
        }

        /// <summary>None when the item names no affiliation.</summary>
        public Affiliation Affiliation
        {
            get { return GetAttributeEnum<Affiliation>("affiliation"); }
            set { SetAttribute("affiliation", value.ToString().ToLower()); }
        }

        public string Nickname
        {
            get { return GetAttribute("nick"); }
            set { SetAttribute("nick", value); }
        }

        public string Reason
        {
            get { return GetTag("reason"); }
            set { SetTag("reason", value); }
        }
    }
}
