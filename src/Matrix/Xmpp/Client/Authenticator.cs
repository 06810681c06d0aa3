/*
 * The processor field is the only state the two paths share. HandleStreamFeatures fills it, and
 * the stream-element handler wired in the constructor feeds it challenges until a Success or
 * Failure clears it. Elements that arrive while no processor is set are ignored, so feature
 * handling has to come before the server's first challenge. Callers learn the outcome only through
 * the handlers added with the Add methods.
 */
using System;
using Matrix.Xml;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using Matrix.Xmpp.Stream;

namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// Runs the SASL login of a client: it picks a mechanism from the server's list, or the one
    /// a start handler sets, builds that processor, sends its auth, feeds it each challenge and
    /// reports success or failure.
    /// </summary>
    internal class Authenticator
    {
        private readonly XmppClient client;
        private SaslProcessor processor;
        /// <summary>
        /// The events stay private; handlers join only through the Add methods below.
        /// </summary>
        private event EventHandler<SaslEventArgs> OnSaslStart;
        private event EventHandler<EventArgs> OnSuccess;
        private event EventHandler<SaslEventArgs> OnFailure;

        public Authenticator(XmppClient client)
        {
            this.client = client;
            // From here on, every element the parser reports reaches OnStreamElement for the life
            // of this object.
            client.GetParser().OnStreamElement += OnStreamElement;
        }

        public void AddSaslStartHandler(EventHandler<SaslEventArgs> handler)
        {
            OnSaslStart += handler;
        }

        public void AddSuccessHandler(EventHandler<EventArgs> handler)
        {
            OnSuccess += handler;
        }

        public void AddFailureHandler(EventHandler<SaslEventArgs> handler)
        {
            OnFailure += handler;
        }

        /// <summary>
        /// Starts the login. A start handler may set Auto to false and pick SaslMechanism with
        /// its SaslProperties, or hand in its own processor.
        /// </summary>
        public void HandleStreamFeatures(StreamFeatures features)
        {
            // The automatic choice is filled in before the start handler runs, so the handler sees
            // it and can keep or replace it.
            var args = new SaslEventArgs { Auto = true, Mechanisms = features == null ? null : features.Mechanisms };
            args.SaslMechanism = SelectMechanism(args.Mechanisms);
            if (OnSaslStart != null)
                OnSaslStart(client, args);

            // A custom processor takes precedence over everything else. Otherwise, while Auto is
            // still true the mechanism is chosen again and any SaslMechanism the handler set is
            // ignored; only with Auto false is the handler's mechanism used.
            processor = args.CustomSaslProcessor ?? CreateProcessor(args.Auto ? SelectMechanism(args.Mechanisms) : args.SaslMechanism);
            // Null comes from None or from a mechanism with no processor, for instance when the
            // server offers nothing known; the login then fails with InvalidMechanism and Init is
            // never called.
            if (processor == null)
            {
                if (OnFailure != null)
                    OnFailure(client, new SaslEventArgs(new Failure(FailureCondition.InvalidMechanism)));
                return;
            }

            // Credentials and properties are all in place before Init, which runs last.
            processor.Username = client.Username;
            processor.Password = client.Password;
            processor.Server = client.XmppDomain;
            processor.SetXmppClient(client);
            processor.SetSaslProperties(args.SaslProperties);
            processor.Init(client);
        }

        private SaslMechanism SelectMechanism(Mechanisms mechanisms)
        {
            if (mechanisms == null)
                return SaslMechanism.None;
            // An anonymous login takes ANONYMOUS or nothing; it never falls back to a password
            // mechanism.
            if (client.AnonymousLogin)
                return Offered(mechanisms, SaslMechanism.Anonymous);
            if (client.UseSso && mechanisms.SupportsMechanism(client.PreferredSsoSaslMechanism))
                return client.PreferredSsoSaslMechanism;
            if (client.ClientCertificate != null && mechanisms.SupportsMechanism(SaslMechanism.External))
                return SaslMechanism.External;
            // These are the last resort, in order of preference: a server offering only PLAIN and
            // DIGEST-MD5 gets DigestMd5.
            foreach (var mechanism in new[] { SaslMechanism.ScramSha1, SaslMechanism.DigestMd5, SaslMechanism.Plain })
                if (mechanisms.SupportsMechanism(mechanism))
                    return mechanism;
            return SaslMechanism.None;
        }

        private static SaslMechanism Offered(Mechanisms mechanisms, SaslMechanism mechanism)
        {
            return mechanisms.SupportsMechanism(mechanism) ? mechanism : SaslMechanism.None;
        }

        private SaslProcessor CreateProcessor(SaslMechanism mechanism)
        {
            switch (mechanism)
            {
                case SaslMechanism.Plain:
                    return new PlainProcessor();
                case SaslMechanism.Anonymous:
                    return new AnonymousProcessor();
                case SaslMechanism.DigestMd5:
                    return new DigestMd5Processor();
                case SaslMechanism.ScramSha1:
                    return new ScramSha1Processor();
                case SaslMechanism.External:
                    return new ExternalSaslProcessor();
                case SaslMechanism.XOauth2:
                    // The bearer form carries the token alone, for logins without a user name.
                    if (string.IsNullOrEmpty(client.Username))
                        return new OAuthBearerProcessor();
                    return new XOauth2Processor();
                case SaslMechanism.XMessengerOauth2:
                    return new XMessengerOauth2Processor();
                case SaslMechanism.Facebook:
                    return new DomainOAuthProcessor();
                case SaslMechanism.XFacebookPlatform:
                    return new FacebookSaslProcessor();
                case SaslMechanism.Gssapi:
                    return new GssapiProcessor();
                case SaslMechanism.Ntlm:
                    return new NtlmProcessor();
                case SaslMechanism.XWindowsLive:
                    return new RestTokenProcessor();
                default:
                    // None and any mechanism not listed give null, which HandleStreamFeatures
                    // reports as a failure.
                    return null;
            }
        }

        private void OnStreamElement(object sender, StanzaEventArgs e)
        {
            // Nothing runs before the features have been handled or after the login has ended.
            if (processor == null)
                return;

            XmppXElement el = e.Stanza;
            if (el is Challenge)
            {
                processor.Parse((Challenge)el);
            }
            else if (el is Success)
            {
                // Clearing the processor before raising the event ends the exchange, so later
                // elements are ignored unless a new login starts.
                processor = null;
                if (OnSuccess != null)
                    OnSuccess(client, new EventArgs());
            }
            else if (el is Failure)
            {
                processor = null;
                if (OnFailure != null)
                    OnFailure(client, new SaslEventArgs((Failure)el));
            }
        }
    }
}
