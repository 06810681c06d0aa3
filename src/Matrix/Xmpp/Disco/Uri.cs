/*
 * Holds internal string constants for the disco classes; Info passes NODE to GetAttribute and
 * SetAttribute.
 */
namespace Matrix.Xmpp.Disco
{
    internal static class Uri
    {
        internal const string VAR = "var";
        internal const string TYPE = "type";
        internal const string NAME = "name";
        internal const string CATEGORY = "category";
        internal const string NODE = "node";
        internal const string JID = "jid";
    }
}
