using Matrix.Xml;

namespace Matrix.Xmpp.Register
{
    /// <summary>
    /// An in-band registration query.
    /// </summary>
    public class Register : XmppXElement
    {
        public string Username
        {
            get { return GetTag("username"); }
            set { SetTag("username", value); }
        }

        public string Password
        {
            get { return GetTag("password"); }
            set { SetTag("password", value); }
        }

        /// <summary>
        /// True asks the server to remove the account.
        /// </summary>
        public bool Remove
        {
            get { return HasTag("remove"); }
            set { SetOrRemoveTag("remove", value); }
        }
    }
}
