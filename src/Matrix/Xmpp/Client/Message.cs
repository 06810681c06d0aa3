/*
 * Declares this namespace's Message, a Base.Message subtype that adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Client
{
    public class Message : Matrix.Xmpp.Base.Message
    {
    }
}
