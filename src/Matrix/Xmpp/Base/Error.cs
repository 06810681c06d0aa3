/*
 * Reads and writes a stanza error through the XmppXElement helpers. The condition is whichever
 * known condition tag is present, and the type is the type attribute. Both map to wire strings
 * through the Name attributes on the two enums below.
 */
using Matrix.Attributes;
using Matrix.Xml;

namespace Matrix.Xmpp.Base
{
    /// <summary>
    /// A stanza error: its type attribute, its condition as a child tag, and an optional text.
    /// </summary>
    public abstract class Error : XmppXElement
    {
        public ErrorCondition Condition
        {
            get
            {
                // Conditions are tried in declaration order and the first tag found wins; with
                // none present the answer is UndefinedCondition.
                foreach (ErrorCondition condition in EnumParser.GetValues<ErrorCondition>())
                    if (HasTag(EnumNameConverter.GetDisplayName(condition)))
                        return condition;
                return ErrorCondition.UndefinedCondition;
            }
            set
            {
                // Every known condition tag is removed first so only one remains: setting
                // ItemNotFound on an error holding <conflict/> leaves just <item-not-found/>.
                foreach (ErrorCondition condition in EnumParser.GetValues<ErrorCondition>())
                    RemoveTag(EnumNameConverter.GetDisplayName(condition));
                SetTag(EnumNameConverter.GetDisplayName(value));
            }
        }

        public ErrorType Type
        {
            get { return EnumParser.ParseByName<ErrorType>(GetAttribute("type") ?? string.Empty); }
            // Writes the member's Name string, so Wait becomes "wait".
            set { SetAttribute("type", EnumNameConverter.GetDisplayName(value)); }
        }

        public string Text
        {
            get { return GetTag("text"); }
            // The text tag lives in the error's own namespace, like the condition tags.
            set { SetTag("text", value); }
        }
    }

    /// <summary>
    /// Each member's Name string is the value written to the type attribute.
    /// </summary>
    public enum ErrorType
    {
        [Name("cancel")]
        Cancel,
        [Name("continue")]
        Continue,
        [Name("modify")]
        Modify,
        [Name("auth")]
        Auth,
        [Name("wait")]
        Wait
    }

    /// <summary>
    /// Declaration order decides which condition wins when several tags are present, and each Name
    /// string is the child tag's local name.
    /// </summary>
    public enum ErrorCondition
    {
        [Name("bad-request")]
        BadRequest,
        [Name("conflict")]
        Conflict,
        [Name("feature-not-implemented")]
        FeatureNotImplemented,
        [Name("forbidden")]
        Forbidden,
        [Name("gone")]
        Gone,
        [Name("internal-server-error")]
        InternalServerError,
        [Name("item-not-found")]
        ItemNotFound,
        [Name("jid-malformed")]
        JidMalformed,
        [Name("not-acceptable")]
        NotAcceptable,
        [Name("not-allowed")]
        NotAllowed,
        [Name("not-authorized")]
        NotAuthorized,
        [Name("policy-violation")]
        PolicyViolation,
        [Name("recipient-unavailable")]
        RecipientUnavailable,
        [Name("redirect")]
        Redirect,
        [Name("registration-required")]
        RegistrationRequired,
        [Name("remote-server-not-found")]
        RemoteServerNotFound,
        [Name("remote-server-timeout")]
        RemoteServerTimeout,
        [Name("resource-constraint")]
        ResourceConstraint,
        [Name("service-unavailable")]
        ServiceUnavailable,
        [Name("subscription-required")]
        SubscriptionRequired,
        [Name("undefined-condition")]
        UndefinedCondition,
        [Name("unexpected-request")]
        UnexpectedRequest
    }
}
