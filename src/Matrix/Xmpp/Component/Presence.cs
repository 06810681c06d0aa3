/*
 * Declares Component.Presence, which derives from Client.Presence and adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Component
{
    public class Presence : Matrix.Xmpp.Client.Presence
    {
    }
}
