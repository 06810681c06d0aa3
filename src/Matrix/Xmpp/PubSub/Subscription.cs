using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// A subscription of the requesting entity.
    /// </summary>
    public class Subscription : Matrix.Xmpp.Base.Subscription
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }
    }
}
