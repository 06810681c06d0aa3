/*
 * Builds the component handshake element, whose text is the hex SHA-1 of the stream id joined
 * directly to the password; for example, "ab" and "cd" hash "abcd".
 */
using Matrix.Xml;
using Matrix.Util;

namespace Matrix.Xmpp.Component
{
    //http://xmpp.org/extensions/xep-0114.html#handshake
    public partial class Handshake : XmppXElement
    {
        public Handshake() { }

        #region << Constructors >>
        public Handshake(string streamid, string password) : this()
        {
            Value = Hash.Sha1HashHex(streamid + password);
        }
        #endregion      
    }
}
