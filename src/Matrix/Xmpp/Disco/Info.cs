using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp.XData;

namespace Matrix.Xmpp.Disco
{
    /// <summary>
    /// A disco#info query: the identities, features and extended data forms of an entity.
    /// </summary>
    public class Info : XmppXElement
    {
        public Identity[] GetIdentities()
        {
            return Elements<Identity>().ToArray();
        }

        public Feature[] GetFeatures()
        {
            return Elements<Feature>().ToArray();
        }

        public Data[] GetDataForms()
        {
            return Elements<Data>().ToArray();
        }
    }
}
