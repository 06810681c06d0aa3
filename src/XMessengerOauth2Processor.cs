/*
 * Sends the OAuth access token as the Auth payload as it is, without the Base64 step the other
 * processors apply, and ignores challenges.
 */
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;

internal sealed class XMessengerOauth2Processor : SaslProcessor
{
    public override void Init(XmppClient con)
    {
        SetXmppClient(con);
        con.Send(new Auth(SaslMechanism.XMessengerOauth2, GetAccessToken()));
    }

    public override void Parse(Challenge ch)
    {
    }

    internal string GetAccessToken()
    {
        // Falls back to an empty token when the SASL properties are not OAuthProperties.
        if (GetOAuthProperties() != null)
        {
            return GetOAuthProperties().AccessToken;
        }
        return string.Empty;
    }

    internal OAuthProperties GetOAuthProperties()
    {
        if (GetSaslProperties() is OAuthProperties)
        {
            return GetSaslProperties() as OAuthProperties;
        }
        return null;
    }
}
