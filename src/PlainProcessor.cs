/*
 * Sends PLAIN credentials in the initial Auth and ignores challenges.
 */
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using System;
using System.Text;

internal sealed class PlainProcessor : SaslProcessor
{
    public override void Init(XmppClient con)
    {
        con.Send(new Auth(SaslMechanism.Plain, EncodePlainCredentials()));
    }

    public override void Parse(Challenge ch)
    {
    }

    internal string EncodePlainCredentials()
    {
        StringBuilder stringBuilder = new StringBuilder();
        // The leading NUL leaves the authorization identity empty. Example: user u and password p
        // give bytes 00 75 00 70, which is AHUAcA== in Base64.
        stringBuilder.Append('\0');
        stringBuilder.Append(Username);
        stringBuilder.Append('\0');
        stringBuilder.Append(Password);
        byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
        return Convert.ToBase64String(bytes, 0, bytes.Length);
    }
}
