/*
 * Runs a GSSAPI SASL exchange through a SecurityContext. Init picks the target, either the
 * client's SSO token or a name built from its host name and Windows domain. It produces the first
 * token from a null input and sends it in the Auth. Parse then feeds each server challenge to the
 * same context and sends its output back.
 */
using Matrix;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using System;
using System.Security.Principal;

internal sealed class GssapiProcessor : SaslProcessor
{
    private SecurityContext securityContext;

    private XmppClient xmppClient;

    public override void Init(XmppClient con)
    {
        xmppClient = con;
        if (xmppClient.GetSsoToken() != null)
        {
            securityContext = new SecurityContext(xmppClient.GetSsoToken());
        }
        else
        {
            string targetName = string.Format(StringLookup.Get(674339152), xmppClient.Hostname, GetWindowsDomain());
            securityContext = new SecurityContext(targetName);
        }
        try
        {
            byte[] bytes;
            securityContext.ProcessToken(null, out bytes);
            xmppClient.Send(new Auth
            {
                SaslMechanism = SaslMechanism.Gssapi,
                Bytes = bytes
            });
        }
        catch (Exception exception)
        {
            xmppClient.RaiseErrorException(xmppClient, exception);
            xmppClient.Close();
        }
    }

    public override void Parse(Challenge ch)
    {
        byte[] bytes = ch.Bytes;
        byte[] responseBytes;
        securityContext.ProcessToken(bytes, out responseBytes);
        xmppClient.Send(new Response
        {
            Bytes = responseBytes
        });
    }

    internal string GetWindowsDomain()
    {
        WindowsIdentity current = WindowsIdentity.GetCurrent();
        if (current != null)
        {
            string name = current.Name;
            string domain = name.Substring(0, name.IndexOf('\\'));
            return domain.ToUpper();
        }
        return null;
    }
}
