using Matrix.Xml;

namespace Matrix.Xmpp.Privacy
{
    /// <summary>
    /// Names the account's default list; without a name it declines it.
    /// </summary>
    public class Default : XmppXElement
    {
        public new string Name
        {
            get { return GetAttribute("name"); }
            set { SetAttribute("name", value); }
        }
    }
}
