/*
 * Exposes the first Error child; setting replaces every Error child, and null removes them.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Client
{
    public class Iq : Matrix.Xmpp.Base.Iq
    {
        public Error Error
        {
            get { return Element<Error>(); }
            set { Replace<Error>(value); }
        }
    }
}
