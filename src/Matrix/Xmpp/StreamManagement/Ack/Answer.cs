using Matrix.Xml;

namespace Matrix.Xmpp.StreamManagement.Ack
{
    public class Answer : XmppXElement
    {
    }
}
