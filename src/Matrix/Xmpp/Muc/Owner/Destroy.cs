using Matrix.Xmpp.Base;

namespace Matrix.Xmpp.Muc.Owner
{
    /// <summary>
    /// Asks to destroy a room; the jid is the room its occupants may go to instead.
    /// </summary>
    public class Destroy : XmppXElementWithJidAttribute
    {
        public string Reason
        {
            get { return GetTag("reason"); }
            set { SetTag("reason", value); }
        }
    }
}
