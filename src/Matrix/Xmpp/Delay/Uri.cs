/*
 * Holds two internal string constants, FROM and STAMP, for this namespace.
 */
namespace Matrix.Xmpp.Delay
{
    internal static class Uri
    {
        internal const string FROM = "from";
        internal const string STAMP = "stamp";
    }
}
