/*
 * Declares Server.Message, a Base.Message subtype that adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Server
{
    public class Message : Matrix.Xmpp.Base.Message
    {
    }
}
