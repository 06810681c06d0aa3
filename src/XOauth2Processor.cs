/*
 * Sends an XOAUTH2 Auth whose payload is a NUL, the user name, another NUL and the access token,
 * UTF-8 encoded and Base64 encoded. Server challenges are ignored.
 */
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using System;
using System.Text;

internal sealed class XOauth2Processor : SaslProcessor
{
    public override void Init(XmppClient con)
    {
        Auth auth = new Auth(SaslMechanism.XOauth2, EncodeInitialResponse());
        // Before sending, the Auth element gets a namespace declaration and an attribute in that
        // namespace, with all names and values taken from the lookup table.
        auth.AddNamespaceDeclaration(StringLookup.Get(674361391), StringLookup.Get(674339179));
        auth.SetNamespacedAttribute(StringLookup.Get(674339179), StringLookup.Get(674339076), StringLookup.Get(674339126));
        con.Send(auth);
    }

    internal string GetAccessToken()
    {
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

    internal string EncodeInitialResponse()
    {
        StringBuilder stringBuilder = new StringBuilder();
        // Example: user u and token t give bytes 00 75 00 74, which is AHUAdA== in Base64. Without
        // OAuthProperties, the token part is empty.
        stringBuilder.Append('\0');
        stringBuilder.Append(Username);
        stringBuilder.Append('\0');
        stringBuilder.Append(GetAccessToken());
        byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
        return Convert.ToBase64String(bytes, 0, bytes.Length);
    }
}
