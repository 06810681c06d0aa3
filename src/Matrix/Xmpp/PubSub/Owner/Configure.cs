using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    /// <summary>
    /// Gets (the form) or sets (a submitted form) the configuration of a node.
    /// </summary>
    public class Configure : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }

        public Matrix.Xmpp.XData.Data XData
        {
            get { return Element<Matrix.Xmpp.XData.Data>(); }
            set { Replace(value); }
        }
    }
}
