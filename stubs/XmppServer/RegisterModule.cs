// The stand-in XMPP server for the library's tests and example: in-band registration (XEP-0077).
// Before login the stream offers the register feature, a register get returns the fields to fill
// in and a set creates the account; once logged in, a set with the user's name and a new
// password changes the password, and a set with remove removes the account.
using System;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using StreamFeatures = Matrix.Xmpp.Stream.StreamFeatures;
using Client = Matrix.Xmpp.Client;
using Register = Matrix.Xmpp.Register.Register;

namespace Matrix.Stubs
{
    internal sealed class RegisterModule : ServerModule
    {
        public RegisterModule(XmppServer server) : base(server)
        {
        }

        public override void AddFeatures(ClientSession session, StreamFeatures features)
        {
            if (session.User == null)
                features.Add(new Matrix.Xmpp.Stream.Features.Register());
        }

        public override bool OnElement(ClientSession session, XmppXElement element)
        {
            var iq = element as Client.Iq;
            var register = iq == null ? null : iq.Query as Register;
            if (register == null || (iq.Type != IqType.Get && iq.Type != IqType.Set))
                return false;
            try
            {
                if (iq.To != null && iq.To.ToString() != Server.Domain && (session.Jid == null || iq.To.ToString() != session.Jid.Bare))
                    return false;
            }
            catch (Exception) { return false; }
            // Only before SASL, or once a resource is bound.
            if (session.User != null && session.Jid == null)
                return false;

            if (iq.Type == IqType.Get)
            {
                // The fields to fill in; a logged-in user gets the name filled in.
                Reply(session, iq, new Register { Username = session.User ?? string.Empty, Password = string.Empty });
                return true;
            }
            string user = register.Username, password = register.Password;
            ErrorCondition? error = null;
            if (session.User == null)
            {
                if (register.Remove)
                    error = ErrorCondition.NotAuthorized;
                else if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password) || !ValidUser(user))
                    error = ErrorCondition.NotAcceptable;
                else if (!Server.SetAccount(user, password, true))
                    error = ErrorCondition.Conflict;
            }
            else if (register.Remove)
                Server.SetAccount(session.User, null, false);
            else if (string.IsNullOrEmpty(password) || !ValidUser(user) || Jid.PrepareUser(user) != session.User)
                error = ErrorCondition.NotAcceptable;
            else
                Server.SetAccount(session.User, password, false);

            if (error == null)
                Reply(session, iq, null);
            else
                Server.ReplyError(session, iq, error.Value, error == ErrorCondition.Conflict ? ErrorType.Cancel : ErrorType.Modify);
            return true;
        }

        private static bool ValidUser(string user)
        {
            try { return !string.IsNullOrEmpty(Jid.PrepareUser(user)); }
            catch (Exception) { return false; }
        }

        private void Reply(ClientSession session, Client.Iq iq, Register register)
        {
            var result = new Client.Iq { Type = IqType.Result, Id = iq.Id, From = new Jid(Server.Domain) };
            if (session.Jid != null)
                result.To = session.Jid;
            if (register != null)
                result.Add(register);
            session.Send(result);
        }
    }
}
