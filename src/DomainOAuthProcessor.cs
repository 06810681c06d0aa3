/*
 * Authenticates with an OAuth access token. Init sends an Auth whose payload joins user, server
 * and token around two strings from the lookup table, then UTF-8 encodes and Base64 encodes it.
 * Server challenges are ignored.
 */
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using System;
using System.Text;

internal sealed class DomainOAuthProcessor : SaslProcessor
{
    public override void Init(XmppClient con)
    {
        con.Send(new Auth(SaslMechanism.Facebook, EncodeUserServerToken()));
    }

    internal string GetAccessToken()
    {
        // Unless the SASL properties are OAuthProperties, the token part is empty, not null.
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

    internal string EncodeUserServerToken()
    {
        StringBuilder stringBuilder = new StringBuilder(StringLookup.Get(674338725));
        stringBuilder.Append(Username);
        // Example: Username u and Server s give u@s, followed by a NUL separator before the second
        // lookup string.
        stringBuilder.Append('@');
        stringBuilder.Append(Server);
        stringBuilder.Append('\0');
        stringBuilder.Append(StringLookup.Get(674338647));
        stringBuilder.Append(GetAccessToken());
        byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
        return Convert.ToBase64String(bytes, 0, bytes.Length);
    }
}
