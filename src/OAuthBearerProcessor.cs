/*
 * Sends the OAuth access token, UTF-8 encoded and Base64 encoded with nothing around it, as the
 * initial Auth payload. Challenges are ignored.
 */
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using System;
using System.Text;

internal sealed class OAuthBearerProcessor : SaslProcessor
{
    public override void Init(XmppClient con)
    {
        con.Send(new Auth(SaslMechanism.XOauth2, EncodeBearerToken()));
    }

    internal string GetAccessToken()
    {
        // With no OAuthProperties, the token, and so the payload, is empty.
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

    public override void Parse(Challenge ch)
    {
    }

    internal string EncodeBearerToken()
    {
        StringBuilder stringBuilder = new StringBuilder();
        // Example: the token ab encodes to YWI=.
        stringBuilder.Append(GetAccessToken());
        byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
        // An empty token gives an empty Base64 string.
        return Convert.ToBase64String(bytes, 0, bytes.Length);
    }
}
