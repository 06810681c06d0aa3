using System;
using System.Text;

using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using Matrix.Xmpp.Client;

/// <summary>
/// This class handles the External saslmechanism
/// </summary>
internal sealed class ExternalSaslProcessor : SaslProcessor
{
    public override void Init(XmppClient con)
    {   
        // Null or empty username sends "=", the SASL marker for an empty initial response.
        if (String.IsNullOrEmpty(Username))
        {
            /* Without a username an empty auth string is sent.
             */
            con.Send(new Auth(SaslMechanism.External, "="));
        }
        else
        {
            /* Send the base64 encoded username.
             */
            con.Send(new Auth(SaslMechanism.External, EncodeUsername()));
        }

    }

    /// <summary>
    /// Challenges are ignored; the auth element carries all the data.
    /// </summary>
    public override void Parse(Challenge ch)
    {
    }

    /// <summary>
    /// Example: "bob" becomes "Ym9i".
    /// </summary>
    internal string EncodeUsername()
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Username);
        return Convert.ToBase64String(bytes, 0, bytes.Length);
    }

}
