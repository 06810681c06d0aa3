using System;

namespace Matrix
{
    /// <summary>
    /// A property that an operation needs was not set.
    /// </summary>
    public class PropertyNotSetException : Exception
    {
        public PropertyNotSetException(string property) : base(property)
        {
        }
    }

    /// <summary>
    /// The stream cannot do what was asked of it.
    /// </summary>
    public class XmppStreamException : Exception
    {
        public XmppStreamException(string message) : base(message)
        {
        }
    }
}

namespace Matrix.Net
{
    /// <summary>
    /// The connection to the server could not be made.
    /// </summary>
    public class SocketConnectException : Exception
    {
        public SocketConnectException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The TLS handshake failed.
    /// </summary>
    public class TlsException : Exception
    {
        public TlsException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace Matrix.Xmpp.Compression
{
    /// <summary>
    /// The server refused stream compression; Stanza holds its failure element.
    /// </summary>
    public class CompressionFailedException : XmppException
    {
        public CompressionFailedException(Matrix.Xml.XmppXElement failure) : base(failure)
        {
        }
    }
}
