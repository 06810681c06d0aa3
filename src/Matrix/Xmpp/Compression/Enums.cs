using Matrix.Attributes;

namespace Matrix.Xmpp.Compression
{
    /// <summary>
    /// The stream compression methods, each named as it is sent on the wire.
    /// </summary>
    public enum Methods
    {
        Unknown = -1,
        [Name("zlib")]
        Zlib
    }

    /// <summary>
    /// The conditions of a compression failure, each named as its tag.
    /// </summary>
    public enum FailureCondition
    {
        UnknownCondition = -1,
        [Name("setup-failed")]
        SetupFailed,
        [Name("processing-failed")]
        ProcessingFailed,
        [Name("unsupported-method")]
        UnsupportedMethod
    }

    internal static class Uri
    {
        internal const string METHOD = "method";
        internal static readonly string FAILURE = StringTable.GetString(674362440);
    }
}
