using Matrix.Xmpp.Base;

namespace Matrix.Xmpp.Muc.User
{
    /// <summary>
    /// An occupant as a room presents it: affiliation, role, nickname and, when shown, the real
    /// jid.
    /// </summary>
    public class Item : XmppXElementWithJidAttribute
    {
        public Role Role
        {
            get { return GetAttributeEnum<Role>("role"); }
            set { SetAttribute("role", value.ToString().ToLower()); }
        }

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
    }
}
