/*
 * Lists SASL mechanisms, each tagged by Name with its exact uppercase wire string. None is -1 and
 * has no Name, so Plain is 0 and each later member counts up by one, ending at 11 for the last
 * one.
 */
using Matrix.Attributes;

namespace Matrix.Xmpp.Sasl
{
    /// <summary>
    /// The SASL mechanisms, each named as it is sent on the wire.
    /// </summary>
    public enum SaslMechanism
    {
        None = -1,
        [Name("PLAIN")]
        Plain,
        [Name("DIGEST-MD5")]
        DigestMd5,
        [Name("SCRAM-SHA-1")]
        ScramSha1,
        [Name("ANONYMOUS")]
        Anonymous,
        [Name("EXTERNAL")]
        External,
        [Name("GSSAPI")]
        Gssapi,
        [Name("NTLM")]
        Ntlm,
        [Name("X-OAUTH2")]
        XOauth2,
        [Name("X-FACEBOOK-PLATFORM")]
        XFacebookPlatform,
        [Name("FACEBOOK")]
        Facebook,
        [Name("X-MESSENGER-OAUTH2")]
        XMessengerOauth2,
        [Name("X-WINDOWSLIVE")]
        XWindowsLive
    }
}
