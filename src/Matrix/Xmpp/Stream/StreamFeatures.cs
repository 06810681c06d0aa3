/*
 * Reports what a stream's feature list offers by looking up child elements by type. Each Supports
 * flag is true when Element<T> finds a child of its type, and Mechanisms, Compression, Session and
 * Caps return that child itself. All the properties are read-only.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Stream
{
    /// <summary>
    /// The features a server offers on a stream; each feature is a child element.
    /// </summary>
    public class StreamFeatures : XmppXElement
    {
        public bool SupportsStartTls
        {
            // Partly qualified names resolve through the enclosing namespaces: Tls.StartTls is
            // Matrix.Xmpp.Tls.StartTls, and Features.Compression is the
            // Matrix.Xmpp.Stream.Features subclass, not Matrix.Xmpp.Compression.Compression.
            get { return Element<Tls.StartTls>() != null; }
        }

        public Sasl.Mechanisms Mechanisms
        {
            get { return Element<Sasl.Mechanisms>(); }
        }

        public bool SupportsRegistration
        {
            get { return Element<Features.Register>() != null; }
        }

        public bool SupportsCompression
        {
            // Goes through the Compression property, so this flag and that property always agree;
            // SupportsSession and Session are paired the same way.
            get { return Compression != null; }
        }

        public Features.Compression Compression
        {
            get { return Element<Features.Compression>(); }
        }

        public bool SupportsBind
        {
            get { return Element<Bind.Bind>() != null; }
        }

        public bool SupportsSession
        {
            get { return Session != null; }
        }

        public Session.Session Session
        {
            get { return Element<Session.Session>(); }
        }

        public bool SupportsStreamManagement
        {
            get { return Element<Features.StreamManagement>() != null; }
        }

        /// <summary>
        /// The server's entity capabilities (XEP-0115), or null.
        /// </summary>
        public Capabilities.Caps Caps
        {
            get { return Element<Capabilities.Caps>(); }
        }
    }
}
