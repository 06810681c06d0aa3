/*
 * Declares Server.Presence, a Base.Presence subtype that adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Server
{
    public class Presence : Matrix.Xmpp.Base.Presence
    {
    }
}
