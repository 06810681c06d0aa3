using Matrix.Xml;

namespace Matrix.Xmpp.Muc
{
    /// <summary>
    /// How much of the discussion history a room sends on entering.
    /// </summary>
    public class History : XmppXElement
    {
        /// <summary>
        /// The most characters of history wanted; -1 when no limit is given.
        /// </summary>
        public int MaxCharacters
        {
            get { return HasAttribute("maxchars") ? GetAttributeInt("maxchars") : -1; }
            set { SetAttribute("maxchars", value); }
        }
    }
}
