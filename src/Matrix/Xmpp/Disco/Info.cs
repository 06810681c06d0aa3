/*
 * Wraps a disco#info element. Node reads and writes the attribute named by Uri.NODE, the Add
 * methods append children, and the Get methods collect the children of one type.
 */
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
        public string Node
        {
            get { return GetAttribute(Uri.NODE); }
            set { SetAttribute(Uri.NODE, value); }
        }

        public void AddIdentity(Identity identity)
        {
            Add(identity);
        }

        public void AddFeature(Feature feature)
        {
            Add(feature);
        }

        /// <summary>
        /// Each Get method copies the matching children into a new array, so later changes to the
        /// element leave an array already returned unchanged.
        /// </summary>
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
