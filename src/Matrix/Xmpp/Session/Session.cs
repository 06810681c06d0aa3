using Matrix.Xml;

namespace Matrix.Xmpp.Session
{
    public class Session : XmppXElement
    {
        /// <summary>
        /// True when the server marks the session request optional.
        /// </summary>
        public bool Optional
        {
            get { return HasTag("optional"); }
        }
    }
}
