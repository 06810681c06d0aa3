/*
 * Holds the internal string constants ID and TYPE, and the three-valued VerifyType enum.
 */
namespace Matrix.Xmpp.Dialback
{
    internal static class Uri
    {
        internal const string ID = "id";
        internal const string TYPE = "type";
    }

    public enum VerifyType
    {
        None,
        Valid,
        Invalid
    }
}
