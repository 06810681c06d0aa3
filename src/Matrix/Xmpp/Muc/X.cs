using Matrix.Xml;

namespace Matrix.Xmpp.Muc
{
    /// <summary>
    /// Marks a presence as a request to enter a room, with the room's password and the history
    /// wanted.
    /// </summary>
    public class X : XmppXElement
    {
        public string Password
        {
            get { return GetTag("password"); }
            set { SetTag("password", value); }
        }

        public History History
        {
            get { return Element<History>(); }
            set { Replace(value); }
        }
    }
}
