using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    /// <summary>
    /// A subscription to the node, as its owner sees it.
    /// </summary>
    public class Subscription : Matrix.Xmpp.Base.Subscription
    {
    }
}
