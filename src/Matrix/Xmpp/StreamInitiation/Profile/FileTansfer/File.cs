using Matrix.Xml;

namespace Matrix.Xmpp.StreamInitiation.Profile.FileTansfer
{
    public class File : XmppXElement
    {
    }
}
