/*
 * Lists the ten data form field types, each tagged by Name with its hyphenated wire string. No
 * values are set explicitly, so they follow declaration order: Boolean is 0 and TextSingle is 9.
 */
using Matrix.Attributes;

namespace Matrix.Xmpp.XData
{
    /// <summary>
    /// The type of a data form field (XEP-0004).
    /// </summary>
    public enum FieldType
    {
        [Name("boolean")]
        Boolean,
        [Name("fixed")]
        Fixed,
        [Name("hidden")]
        Hidden,
        [Name("jid-multi")]
        JidMulti,
        [Name("jid-single")]
        JidSingle,
        [Name("list-multi")]
        ListMulti,
        [Name("list-single")]
        ListSingle,
        [Name("text-multi")]
        TextMulti,
        [Name("text-private")]
        TextPrivate,
        [Name("text-single")]
        TextSingle
    }
}
