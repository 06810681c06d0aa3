/*
 * Declares EquivalentLabel, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.SecurityLabels
{
    public class EquivalentLabel : XmppXElement
    {
    }
}
