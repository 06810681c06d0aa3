/*
 * Adds nothing to XmppXElement; the base constructor gives its name.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.AdvancedMessageProcessing
{
    public class InvalidRules : XmppXElement
    {
    }
}
