/*
 * Declares Component.Message, which derives from Client.Message and adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Component
{
    public class Message : Matrix.Xmpp.Client.Message
    {
    }
}
