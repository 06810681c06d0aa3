// The stand-in XMPP server for the library's tests and example: what it offers around the
// connection. STARTTLS and old-style SSL (TLS from the first byte, on a port of its own) with the
// server's certificate; SASL EXTERNAL for a client certificate that the server's certificate
// signed; zlib stream compression (XEP-0138); stream management acks (XEP-0198); and the
// certificates themselves.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Matrix.Xml;
using Matrix.Xmpp.Compression;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Stream;
using Matrix.Xmpp.StreamManagement;
using Matrix.Xmpp.StreamManagement.Ack;
using Matrix.Xmpp.Tls;
using SaslFailure = Matrix.Xmpp.Sasl.Failure;
using SaslFailureCondition = Matrix.Xmpp.Sasl.FailureCondition;
using Stream = System.IO.Stream;

namespace Matrix.Stubs
{
    internal sealed class TransportModule : ServerModule
    {
        private sealed class State
        {
            public bool Secured, Compressed;
            public X509Certificate ClientCertificate;
            public int ManagedFrom = -1; // stanzas read before stream management was enabled
        }

        private readonly Dictionary<ClientSession, State> states = new Dictionary<ClientSession, State>();
        private TcpListener sslListener;

        public TransportModule(XmppServer server) : base(server) { }

        private State Of(ClientSession session)
        {
            lock (states)
            {
                State state;
                if (!states.TryGetValue(session, out state))
                    states.Add(session, state = new State());
                return state;
            }
        }

        public override void OnSessionEnded(ClientSession session)
        {
            lock (states)
                states.Remove(session);
        }

        public override void AddFeatures(ClientSession session, StreamFeatures features)
        {
            State state = Of(session);
            if (session.User == null)
            {
                if (Server.Certificate != null && !state.Secured)
                    features.Add(new StartTls());
                if (state.ClientCertificate != null)
                    features.Mechanisms.Add(new Mechanism(SaslMechanism.External));
                return;
            }
            // Compression comes after SASL and before bind (XEP-0138), as does stream management's
            // feature, which a client enables once bound (XEP-0198).
            if (Server.Compression && !state.Compressed)
            {
                var compression = new Matrix.Xmpp.Stream.Features.Compression();
                compression.AddMethod(Methods.Zlib);
                features.Add(compression);
            }
            if (session.Jid == null)
                features.Add(new Matrix.Xmpp.Stream.Features.StreamManagement());
        }

        public override bool OnElement(ClientSession session, XmppXElement element)
        {
            State state = Of(session);
            var auth = element as Auth;
            var compress = element as Compress;
            if (element is StartTls && Server.Certificate != null && !state.Secured && session.User == null)
            {
                session.Send(new Proceed());
                session.Upgrade(stream => Secure(state, stream));
            }
            else if (auth != null && auth.SaslMechanism == SaslMechanism.External && session.User == null)
            {
                string user = CertificateUser(state.ClientCertificate, auth.Bytes);
                if (user == null)
                    session.Send(new SaslFailure(SaslFailureCondition.NotAuthorized));
                else
                {
                    session.User = user;
                    session.Send(new Success());
                }
            }
            else if (compress != null && Server.Compression && !state.Compressed && session.User != null)
            {
                if (compress.Method != Methods.Zlib)
                {
                    session.Send(new Matrix.Xmpp.Compression.Failure { Condition = Matrix.Xmpp.Compression.FailureCondition.UnsupportedMethod });
                    return true;
                }
                state.Compressed = true;
                session.Send(new Compresed());
                session.Upgrade(stream => new ZlibStream(stream));
            }
            else if (element is Enable)
            {
                // Only a bound session may enable it.
                state.ManagedFrom = session.Jid != null ? session.StanzasRead : -1;
                session.Send(state.ManagedFrom >= 0 ? (XmppXElement)new Enabled() : new Failed());
            }
            else if (element is Request && state.ManagedFrom >= 0)
                session.Send(new Answer { LastHandledStanza = session.StanzasRead - state.ManagedFrom });
            else
                return false;
            return true;
        }

        /// <summary>The TLS handshake as server; the client may show a certificate.</summary>
        private Stream Secure(State state, Stream stream)
        {
            var ssl = new SslStream(stream, false, (sender, certificate, chain, errors) => true);
            try
            {
                // TLS 1.2: the versions before it are deprecated (RFC 8996).
                ssl.AuthenticateAsServer(Server.Certificate, true, SslProtocols.Tls12, false);
            }
            catch (Exception ex)
            {
                Server.WriteLog("TLS handshake failed: " + ex.Message);
                return null;
            }
            state.Secured = true;
            state.ClientCertificate = ssl.RemoteCertificate;
            return ssl;
        }

        /// <summary>
        /// The user a client certificate stands for: one the server's certificate signed, valid
        /// now, named CN=user@domain for an account here; an authorization identity, when given,
        /// must name the same user. Null otherwise.
        /// </summary>
        private string CertificateUser(X509Certificate certificate, byte[] authzid)
        {
            if (certificate == null)
                return null;
            var client = new X509Certificate2(certificate);
            var raw = new Mono.Security.X509.X509Certificate(client.RawData);
            if (client.Issuer != Server.Certificate.Subject || !raw.VerifySignature((RSA)Server.Certificate.PublicKey.Key)
                || DateTime.Now < client.NotBefore || DateTime.Now > client.NotAfter)
                return null;
            string name = client.GetNameInfo(X509NameType.SimpleName, false);
            int at = name.LastIndexOf('@');
            XmppServer.Account account = at > 0 && name.Substring(at + 1) == Server.Domain ? Server.FindAccount(name.Substring(0, at)) : null;
            if (account == null)
                return null;
            string asked = authzid == null ? string.Empty : Encoding.UTF8.GetString(authzid);
            return asked.Length == 0 || asked == account.User || asked == account.User + "@" + Server.Domain ? account.User : null;
        }

        public int StartSsl(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            sslListener = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                        Server.Serve(listener.AcceptTcpClient(), session => session.Upgrade(stream => Secure(Of(session), stream)));
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true, Name = "XmppServer SSL accept" }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            if (sslListener != null)
                sslListener.Stop();
        }
    }

    /// <summary>
    /// A zlib stream each way over a connection (RFC 1950): reads inflate the client's stream with
    /// System.IO.Compression after its two-byte header; each write is deflated with the library's
    /// own Compressor and flushed, so that it arrives whole (Mono's DeflateStream does not flush).
    /// </summary>
    internal sealed class ZlibStream : Stream
    {
        private readonly Stream inner;
        private readonly DeflateStream inflater;
        private readonly Compressor compressor = new Compressor(-1, false);
        private bool headerRead;

        public ZlibStream(Stream inner)
        {
            this.inner = inner;
            inflater = new DeflateStream(inner, CompressionMode.Decompress, true);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!headerRead)
            {
                // CMF, FLG: method 8 (deflate), no preset dictionary, a multiple of 31 together.
                int cmf = inner.ReadByte(), flg = inner.ReadByte();
                if (flg < 0)
                    return 0;
                if ((cmf & 15) != 8 || (flg & 32) != 0 || (cmf * 256 + flg) % 31 != 0)
                    throw new IOException("not a zlib stream");
                headerRead = true;
            }
            // One byte a call: Mono's DeflateStream waits until it has filled the whole buffer.
            return inflater.Read(buffer, offset, Math.Min(count, 1));
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            compressor.SetInputRange(buffer, offset, count);
            compressor.SetFlushRequested();
            var output = new byte[4096];
            int n;
            while ((n = compressor.Deflate(output)) > 0)
                inner.Write(output, 0, n);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { inner.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Certificates for the server and its clients, made with Mono.Security (Mono does not
    /// implement CertificateRequest.CreateSelfSigned).
    /// </summary>
    public static class Certificates
    {
        /// <summary>
        /// A new 2048-bit RSA certificate with its private key, CN=subject, valid from a day ago
        /// for two days, signed by issuer's key or, without an issuer, by its own.
        /// </summary>
        public static X509Certificate2 Make(string subject, X509Certificate2 issuer = null)
        {
            var key = new RSACryptoServiceProvider(2048);
            var serial = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(serial);
            serial[0] &= 0x7f;
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = serial,
                IssuerName = issuer == null ? "CN=" + subject : issuer.Subject,
                SubjectName = "CN=" + subject,
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(1),
                SubjectPublicKey = key,
                Hash = "SHA256"
            };
            byte[] raw = builder.Sign(issuer == null ? key : (RSA)issuer.PrivateKey);
            var pkcs12 = new Mono.Security.X509.PKCS12 { Password = "-" };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(raw));
            pkcs12.AddPkcs8ShroudedKeyBag(key);
            var certificate = new X509Certificate2(pkcs12.GetBytes(), "-");
            // Mono loses the private key of about one such import in a hundred; that one is made anew.
            return certificate.PrivateKey != null ? certificate : Make(subject, issuer);
        }
    }
}
