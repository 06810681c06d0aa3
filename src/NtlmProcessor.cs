/*
 * Runs the NTLM SASL exchange. Init creates the security context and sends an Auth with no initial
 * data. Each challenge is passed to the context, and its output token goes back as the Response.
 */
using Matrix;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using System;

internal sealed class NtlmProcessor : SaslProcessor
{
    private SecurityContext securityContext;

    private XmppClient xmppClient;

    public override void Init(XmppClient con)
    {
        xmppClient = con;
        securityContext = new SecurityContext(StringLookup.Get(674339141), ContextFlags.Delegate);
        xmppClient.Send(new Auth
        {
            SaslMechanism = SaslMechanism.Ntlm
        });
    }

    public override void Parse(Challenge ch)
    {
        byte[] bytes = ch.Bytes;
        // An empty or missing challenge reaches ProcessToken as null, the same input the GSSAPI
        // processor uses for its first token.
        byte[] challengeBytes = (bytes == null || bytes.Length == 0) ? null : bytes;
        byte[] responseBytes = default(byte[]);
        securityContext.ProcessToken(challengeBytes, out responseBytes);
        xmppClient.Send(new Response
        {
            Bytes = responseBytes
        });
    }
}
