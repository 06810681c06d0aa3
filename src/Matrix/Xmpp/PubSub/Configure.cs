using Matrix.Xml;

namespace Matrix.Xmpp.PubSub
{
    /// <summary>
    /// The configuration of a node being created: empty for the defaults, or a submitted form.
    /// </summary>
    public class Configure : XmppXElement
    {
        public Matrix.Xmpp.XData.Data XData
        {
            get { return Element<Matrix.Xmpp.XData.Data>(); }
            set { Replace(value); }
        }
    }
}
