using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// An item of a node; its payload is its child element.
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
