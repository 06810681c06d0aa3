/*
 * Declares a member-less element type on top of XmppXElement.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.AdvancedMessageProcessing
{
    public class UnsupportedConditions : XmppXElement
    {
    }
}
