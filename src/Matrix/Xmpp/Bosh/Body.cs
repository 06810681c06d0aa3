using System.Globalization;
using System.Xml.Linq;
using Matrix.Xml;

namespace Matrix.Xmpp.Bosh
{
    /// <summary>
    /// The body element that wraps every request and every response of a BOSH session. Its name
    /// and namespace come from the Factory registration; the stanzas it carries are its children.
    /// </summary>
    public class Body : XmppXElement
    {
        // The prefix and namespace of the xmpp: attributes (version, restart) that carry an XMPP
        // stream over BOSH. No hidden-string id for them appears anywhere in the code, so they are
        // written plainly, like the attribute names below.
        private const string XmppPrefix = "xmpp";
        private const string XmppNamespace = "urn:xmpp:xbosh";

        /// <summary>
        /// Declares the xmpp prefix on the body, so XmppVersion and XmppRestart are written with it.
        /// </summary>
        public void DeclareXmppPrefix()
        {
            AddNamespaceDeclaration(XmppPrefix, XmppNamespace);
        }

        /// <summary>
        /// Declares the stream prefix on the body, the same prefix and namespace the stream header
        /// declares (Client.Stream), for stream elements such as features and errors it carries.
        /// </summary>
        public void DeclareStreamPrefix()
        {
            XName stream = Factory.GetRegisteredName(typeof(Matrix.Xmpp.Base.Stream));
            AddNamespaceDeclaration(stream.LocalName, stream.NamespaceName);
        }

        public string Sid
        {
            get { return GetAttribute("sid"); }
            set { SetAttribute("sid", value); }
        }

        /// <summary>
        /// The request id; 0 when missing.
        /// </summary>
        public long Rid
        {
            get
            {
                long value;
                long.TryParse(GetAttribute("rid"), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
                return value;
            }
            set { SetAttribute("rid", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public Jid To
        {
            get { return GetAttributeJid("to"); }
            set { SetAttribute("to", value); }
        }

        /// <summary>
        /// The BOSH protocol version, for example "1.6".
        /// </summary>
        public string Version
        {
            get { return GetAttribute("ver"); }
            set { SetAttribute("ver", value); }
        }

        /// <summary>
        /// The XMPP version of the stream the session carries (xmpp:version).
        /// </summary>
        public string XmppVersion
        {
            get { return GetAttribute(XmppNamespace, "version"); }
            set { SetNamespacedAttribute(XmppNamespace, "version", value); }
        }

        /// <summary>
        /// Asks the connection manager to restart the stream (xmpp:restart); written only when true.
        /// </summary>
        public bool XmppRestart
        {
            get { return IsTrue(GetAttribute(XmppNamespace, "restart")); }
            set { SetNamespacedAttribute(XmppNamespace, "restart", value ? "true" : null); }
        }

        /// <summary>
        /// The longest time in seconds the connection manager may hold a request.
        /// </summary>
        public int Wait
        {
            get { return GetAttributeInt("wait"); }
            set { SetAttribute("wait", value); }
        }

        /// <summary>
        /// The number of requests the connection manager may hold at once.
        /// </summary>
        public int Hold
        {
            get { return GetAttributeInt("hold"); }
            set { SetAttribute("hold", value); }
        }

        public int Inactivity
        {
            get { return GetAttributeInt("inactivity"); }
            set { SetAttribute("inactivity", value); }
        }

        public int Polling
        {
            get { return GetAttributeInt("polling"); }
            set { SetAttribute("polling", value); }
        }

        public int MaxPause
        {
            get { return GetAttributeInt("maxpause"); }
            set { SetAttribute("maxpause", value); }
        }

        /// <summary>
        /// Whether the session uses the key sequence (Key, NewKey).
        /// </summary>
        public bool Secure
        {
            get { return IsTrue(GetAttribute("secure")); }
            set { SetAttribute("secure", value ? "true" : "false"); }
        }

        /// <summary>
        /// The key of this request: hashed once it gives the key of the request before.
        /// </summary>
        public string Key
        {
            get { return GetAttribute("key"); }
            set { SetAttribute("key", value); }
        }

        /// <summary>
        /// The top of a new key sequence.
        /// </summary>
        public string NewKey
        {
            get { return GetAttribute("newkey"); }
            set { SetAttribute("newkey", value); }
        }

        /// <summary>
        /// The type of the body; <see cref="Bosh.Type.None"/> when it has none.
        /// </summary>
        public Type Type
        {
            get { return EnumParser.ParseByName<Type>(GetAttribute("type") ?? string.Empty); }
            set
            {
                if (value == Type.None)
                    RemoveAttribute("type");
                else
                    SetAttribute("type", EnumNameConverter.GetDisplayName(value));
            }
        }

        private static bool IsTrue(string value)
        {
            return value == "true" || value == "1";
        }
    }
}
