using Matrix.Xml;

namespace Matrix.Xmpp.Privacy
{
    /// <summary>
    /// Names the session's active list; without a name it declines it.
    /// </summary>
    public class Active : XmppXElement
    {
        public new string Name
        {
            get { return GetAttribute("name"); }
            set { SetAttribute("name", value); }
        }
    }
}
