/*
 * Runs SCRAM-SHA-1. Init normalizes the password and sends the client-first message, and Parse
 * turns the server's challenge into the client-final message.
 */
using Matrix;
using Matrix.Sasl;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using System.Text;

internal sealed class ScramSha1Processor : SaslProcessor
{
    private string preparedPassword;

    private string username;

    private ScramHelper scramHelper;

    public override void Init(XmppClient con)
    {
        SetXmppClient(con);
        // Parse reuses this helper, so Init must run before it.
        scramHelper = new ScramHelper();
        username = Username;
        // The password is prepared once here and reused when Parse builds the final message.
        preparedPassword = PasswordHelper.PrepareNormalizedKC(Password);
        string b64String = ToB64String(scramHelper.GenerateFirstClientMessage(username));
        con.Send(new Auth(SaslMechanism.ScramSha1, b64String));
    }

    public override void Parse(Challenge ch)
    {
        byte[] bytes = ch.Bytes;
        string message = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        string data = scramHelper.GenerateFinalClientMessage(message, preparedPassword);
        GetXmppClient().Send(new Response(ToB64String(data)));
    }
}
