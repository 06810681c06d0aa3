/*
 * Declares Server.Iq, a Base.Iq subtype that adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Server
{
    public class Iq : Matrix.Xmpp.Base.Iq
    {
    }
}
