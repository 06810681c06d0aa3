/*
 * Passes a certificate, its chain and the SSL policy errors to a handler. The handler may set
 * AcceptCertificate, which starts as false.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Matrix
{
    public class CertificateEventArgs : EventArgs
    {
        public CertificateEventArgs(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Certificate = certificate;
            Chain = chain;
            SslPolicyErrors = sslPolicyErrors;
        }

        public X509Certificate Certificate { get; set; }
        public X509Chain Chain { get; set; }
        public SslPolicyErrors SslPolicyErrors { get; set; }

        public bool AcceptCertificate { get; set; }
    }
}
