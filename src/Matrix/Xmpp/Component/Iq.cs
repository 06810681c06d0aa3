/*
 * Declares Component.Iq, which derives from Client.Iq and adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Component
{
    public class Iq : Matrix.Xmpp.Client.Iq
    {
    }
}
