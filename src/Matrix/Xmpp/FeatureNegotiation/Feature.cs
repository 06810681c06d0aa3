using Matrix.Xml;

namespace Matrix.Xmpp.FeatureNegotiation
{
    public class Feature : XmppXElement
    {
    }
}
