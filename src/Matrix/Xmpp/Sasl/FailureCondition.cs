/*
 * Lists the SASL failure conditions, each tagged by the Name attribute with its lowercase
 * hyphenated tag. UnknownCondition is set to -1 and has no Name, so the named members take the
 * values 0 (Aborted) to 10 (TemporaryAuthFailure) in declaration order.
 */
using Matrix.Attributes;

namespace Matrix.Xmpp.Sasl
{
    /// <summary>
    /// The conditions of a SASL failure, each named as its tag.
    /// </summary>
    public enum FailureCondition
    {
        /// <summary>
        /// Reordering or inserting members shifts the numeric values of every named member after
        /// the change.
        /// </summary>
        UnknownCondition = -1,
        [Name("aborted")]
        Aborted,
        [Name("account-disabled")]
        AccountDisabled,
        [Name("credentials-expired")]
        CredentialsExpired,
        [Name("encryption-required")]
        EncryptionRequired,
        [Name("incorrect-encoding")]
        IncorrectEncoding,
        [Name("invalid-authzid")]
        InvalidAuthzid,
        [Name("invalid-mechanism")]
        InvalidMechanism,
        [Name("malformed-request")]
        MalformedRequest,
        [Name("mechanism-too-weak")]
        MechanismTooWeak,
        [Name("not-authorized")]
        NotAuthorized,
        [Name("temporary-auth-failure")]
        TemporaryAuthFailure
    }
}
