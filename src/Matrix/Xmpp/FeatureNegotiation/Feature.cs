using Matrix.Xml;

namespace Matrix.Xmpp.FeatureNegotiation
{
    /// <summary>
    /// Feature negotiation (XEP-0020): a data form that offers or picks options.
    /// </summary>
    public class Feature : XmppXElement
    {
        public XData.Data XData
        {
            get { return Element<XData.Data>(); }
            set { Replace(value); }
        }
    }
}
