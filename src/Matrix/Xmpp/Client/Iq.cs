using Matrix.Xml;

namespace Matrix.Xmpp.Client
{
    public class Iq : Matrix.Xmpp.Base.Iq
    {
    }
}
