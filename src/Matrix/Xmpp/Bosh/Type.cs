using Matrix.Attributes;

namespace Matrix.Xmpp.Bosh
{
    /// <summary>
    /// The type attribute of a BOSH body.
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// No type attribute: an ordinary request or response.
        /// </summary>
        None = -1,

        /// <summary>
        /// Ends the session.
        /// </summary>
        [Name("terminate")]
        Terminate = 0,

        /// <summary>
        /// A recoverable error: the client may send the requests again.
        /// </summary>
        [Name("error")]
        Error = 1
    }
}
