/*
 * Starts anonymous SASL: Init sends a bare Auth with no credentials, and Parse ignores every
 * challenge.
 */
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;

internal sealed class AnonymousProcessor : SaslProcessor
{
    public override void Init(XmppClient con)
    {
        con.Send(new Auth(SaslMechanism.Anonymous));
    }

    public override void Parse(Challenge ch)
    {
    }
}
