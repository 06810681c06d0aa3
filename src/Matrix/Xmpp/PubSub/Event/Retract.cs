/*
 * Exposes the "id" attribute of this element as the string property Id.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    /// <summary>
    /// A retracted item.
    /// </summary>
    public class Retract : XmppXElement
    {
        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }
    }
}
