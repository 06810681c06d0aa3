/*
 * Reads and writes the "node" attribute, and appends or lists Affiliation children.
 * GetAffiliations hands back the Elements<Affiliation> sequence itself, without copying it into an
 * array as Disco.Info does.
 */
using System.Collections.Generic;
using Matrix.Xml;

namespace Matrix.Xmpp.PubSub.Owner
{
    /// <summary>
    /// The affiliations of a node.
    /// </summary>
    public class Affiliations : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }

        public void AddAffiliation(Affiliation affiliation)
        {
            Add(affiliation);
        }

        public IEnumerable<Affiliation> GetAffiliations()
        {
            return Elements<Affiliation>();
        }
    }
}
