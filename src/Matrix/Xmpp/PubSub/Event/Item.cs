using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Event
{
    /// <summary>
    /// A published item; its payload is its child element.
    /// </summary>
    public class Item : XmppXElement
    {
        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }
    }
}
