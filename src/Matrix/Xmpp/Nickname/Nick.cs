/*
 * An explicit cast from a string builds a new Nick whose Value is that string.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Nickname
{
    public class Nick : XmppXElement
    {
        public static explicit operator Nick(string nickname)
        {
            return new Nick { Value = nickname };
        }
    }
}
