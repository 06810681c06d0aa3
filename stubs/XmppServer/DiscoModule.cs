// The stand-in XMPP server for the library's tests and example: service discovery (XEP-0030) of
// what the server serves itself. The disco#info and disco#items it answers are collected from
// every module (AddDiscoInfo/AddDiscoItems); this module adds the server's own identity and the
// features the server handles itself. Queries to a client's full Jid are routed to that client.
using System;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Disco;
using Client = Matrix.Xmpp.Client;

namespace Matrix.Stubs
{
    internal sealed class DiscoModule : ServerModule
    {
        public DiscoModule(XmppServer server) : base(server)
        {
        }

        public override bool OnElement(ClientSession session, XmppXElement element)
        {
            var iq = element as Client.Iq;
            if (iq == null || session.Jid == null || iq.Type != IqType.Get || !(iq.Query is Info || iq.Query is Items))
                return false;
            Jid to;
            try { to = iq.To; }
            catch (Exception) { return false; }
            if (to != null && to.Resource != null && !string.IsNullOrEmpty(to.User))
                return false;
            Jid target = to ?? new Jid(Server.Domain);
            bool self = target.ToString() == Server.Domain;

            XmppXElement result;
            var info = iq.Query as Info;
            if (info != null)
            {
                var collected = new Info { Node = info.Node };
                foreach (ServerModule module in Server.Modules)
                    module.AddDiscoInfo(target, collected);
                // A feature offered by several modules is listed once.
                foreach (Feature twice in collected.GetFeatures().GroupBy(f => f.Var).SelectMany(g => g.Skip(1)).ToList())
                    twice.Remove();
                result = collected.HasElements ? collected : null;
            }
            else
            {
                var items = (Items)iq.Query;
                var collected = new Items { Node = items.Node };
                foreach (ServerModule module in Server.Modules)
                    module.AddDiscoItems(target, collected);
                // An entity someone describes may have no items; a node must be known to someone.
                var described = new Info();
                foreach (ServerModule module in Server.Modules)
                    module.AddDiscoInfo(target, described);
                result = collected.HasElements || (items.Node == null && (self || described.HasElements)) ? collected : null;
            }

            if (result == null)
            {
                // Nobody describes it: the server's unknown nodes are not found; other addresses
                // are left to the server's own handling.
                if (!self)
                    return false;
                Server.ReplyError(session, iq, ErrorCondition.ItemNotFound, ErrorType.Cancel);
                return true;
            }
            var reply = new Client.Iq { Type = IqType.Result, Id = iq.Id, To = session.Jid, From = target };
            reply.Add(result);
            session.Send(reply);
            return true;
        }

        /// <summary>The server's identity, and the features this module and the session answer.</summary>
        public override void AddDiscoInfo(Jid jid, Info info)
        {
            if (jid.ToString() != Server.Domain || info.Node != null)
                return;
            info.AddIdentity(new Identity("im", "server"));
            foreach (XmppXElement handled in new XmppXElement[] { new Info(), new Items(), new Matrix.Xmpp.Session.Session(), new Matrix.Xmpp.Roster.Roster() })
                info.AddFeature(new Feature(handled.Name.NamespaceName));
        }
    }
}
