/*
 * Holds the strings node, ver and hash as constants inside the assembly.
 */
namespace Matrix.Xmpp.Capabilities
{
    internal static class Uri
    {
        internal const string Node = "node";
        internal const string Version = "ver";
        internal const string Hash = "hash";
    }
}
