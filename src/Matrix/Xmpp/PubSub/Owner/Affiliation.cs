/*
 * Maps one owner-side affiliation entry onto its "jid" and "affiliation" attributes, reading and
 * writing each through the inherited attribute helpers.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    /// <summary>
    /// The affiliation of a jid with a node.
    /// </summary>
    public class Affiliation : XmppXElement
    {
        public Jid Jid
        {
            get { return GetAttributeJid("jid"); }
            set { SetAttribute("jid", value); }
        }

        public AffiliationType AffiliationType
        {
            get { return GetAttributeEnum<AffiliationType>("affiliation"); }
            // Writes the lower-cased enum name, so AffiliationType.Publisher becomes "publisher".
            set { SetAttribute("affiliation", value.ToString().ToLower()); }
        }
    }
}
