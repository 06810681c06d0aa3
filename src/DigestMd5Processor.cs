/*
 * Answers the DIGEST-MD5 SASL exchange. Init records the client and sends the Auth, and Parse
 * answers each server challenge through that same stored client.
 */
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using System.Text;

internal sealed class DigestMd5Processor : SaslProcessor
{
    public override void Init(XmppClient con)
    {
        SetXmppClient(con);
        con.Send(new Auth(SaslMechanism.DigestMd5));
    }

    public override void Parse(Challenge ch)
    {
        byte[] bytes = ch.Bytes;
        string message = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
        DigestChallenge challenge = new DigestChallenge(message);
        // A challenge with no response-auth value gets the computed digest response. Otherwise it
        // is the server's closing challenge, answered with an empty Response.
        if (challenge.GetResponseAuth() == null)
        {
            DigestResponseBuilder responseBuilder = new DigestResponseBuilder(challenge, this);
            string text = responseBuilder.BuildResponse();
            byte[] responseBytes = Encoding.UTF8.GetBytes(text);
            GetXmppClient().Send(new Response
            {
                Bytes = responseBytes
            });
        }
        else
        {
            GetXmppClient().Send(new Response());
        }
    }
}
