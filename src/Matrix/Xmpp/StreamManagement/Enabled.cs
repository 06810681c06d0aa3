using Matrix.Xml;

namespace Matrix.Xmpp.StreamManagement
{
    /// <summary>
    /// The server's answer that stream management is on.
    /// </summary>
    public class Enabled : XmppXElement
    {
        /// <summary>
        /// True when the server allows the stream to be resumed.
        /// </summary>
        public bool Resume
        {
            get
            {
                string resume = GetAttribute("resume");
                return resume == "true" || resume == "1";
            }
            set { SetAttribute("resume", value ? "true" : "false"); }
        }

        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }
    }
}
