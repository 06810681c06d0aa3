// The stand-in XMPP server for the library's tests and example: a publish-subscribe service
// (XEP-0060) on the subdomain "pubsub." + the server's domain. Its nodes have an owner, a
// configuration form, items, subscriptions and affiliations; each request is applied to them, and
// the subscribers get the notifications (items, retract, purge, delete, configuration) as event
// messages. Disco lists the service on the server and the nodes on the service.
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.XData;
using Client = Matrix.Xmpp.Client;
using Disco = Matrix.Xmpp.Disco;
using Event = Matrix.Xmpp.PubSub.Event;
using Owner = Matrix.Xmpp.PubSub.Owner;
using PS = Matrix.Xmpp.PubSub;

namespace Matrix.Stubs
{
    internal sealed class PubSubModule : ServerModule
    {
        /// <summary>
        /// These field names lack the pubsub# prefix that XEP-0060 node configuration fields carry,
        /// so a submitted form that uses the standard names, such as pubsub#deliver_payloads,
        /// matches none of them, and Configure then leaves the node unchanged.
        /// </summary>
        private const string Title = "title", DeliverPayloads = "deliver_payloads", NotifyRetract = "notify_retract",
            NotifyDelete = "notify_delete", NotifyConfig = "notify_config";

        private static readonly string True = new Value(true).Value, False = new Value(false).Value;

        private sealed class Node
        {
            public string Name;
            // The configuration, field by field; retract also governs the purge notification.
            public Dictionary<string, string> Config = new Dictionary<string, string>
            {
                { Title, "" }, { DeliverPayloads, True }, { NotifyRetract, True }, { NotifyDelete, True }, { NotifyConfig, False }
            };
            public readonly Dictionary<string, PS.Item> Items = new Dictionary<string, PS.Item>();
            public readonly List<Subscription> Subscriptions = new List<Subscription>();
            // Bare Jid to affiliation; the creator is the owner, a subscriber becomes a member.
            public Dictionary<string, PS.AffiliationType> Affiliations = new Dictionary<string, PS.AffiliationType>();

            public PS.AffiliationType AffiliationOf(string bare)
            {
                PS.AffiliationType affiliation;
                return Affiliations.TryGetValue(bare, out affiliation) ? affiliation : PS.AffiliationType.None;
            }

            public Data Form(FormType type)
            {
                // The form holds only the five fields in Config, with no hidden FORM_TYPE field,
                // which XEP-0060 node configuration forms include.
                var data = new Data(type);
                foreach (KeyValuePair<string, string> field in Config)
                    data.AddField(new Field(field.Key, field.Value) { Type = field.Key == Title ? FieldType.TextSingle : FieldType.Boolean });
                return data;
            }
        }

        private sealed class Subscription
        {
            public Jid Jid;
            public string Id;
        }

        /// <summary>A request the service refuses, with the error it answers.</summary>
        private sealed class Refused : Exception
        {
            public readonly ErrorCondition Condition;
            public readonly ErrorType Type;

            public Refused(ErrorCondition condition, ErrorType type)
            {
                Condition = condition;
                Type = type;
            }
        }

        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();

        public PubSubModule(XmppServer server) : base(server)
        {
        }

        private string Service
        {
            get { return "pubsub." + Server.Domain; }
        }

        public override bool OnElement(ClientSession session, XmppXElement element)
        {
            var iq = element as Client.Iq;
            if (iq == null || session.Jid == null || iq.Query is Disco.Info || iq.Query is Disco.Items)
                return false;
            Jid to;
            try { to = iq.To; }
            catch (Exception) { return false; }
            if (to == null || to.ToString() != Service)
                return false;
            if (iq.Type == IqType.Result || iq.Type == IqType.Error)
                return true;

            var events = new List<Client.Message>();
            Client.Iq result = new Client.Iq { Type = IqType.Result, Id = iq.Id, To = session.Jid, From = to };
            try
            {
                lock (nodes)
                {
                    XmppXElement payload = Apply(session.Jid, iq, events);
                    if (payload != null)
                        result.Add(payload);
                }
            }
            catch (Refused refused)
            {
                Server.ReplyError(session, iq, refused.Condition, refused.Type);
                return true;
            }
            session.Send(result);
            foreach (Client.Message message in events)
            {
                IEnumerable<ClientSession> targets = message.To.Resource != null
                    ? new[] { Server.FindBound(message.To) }.Where(s => s != null) : Server.SessionsOf(message.To);
                foreach (ClientSession target in targets)
                    target.Deliver(message);
            }
            return true;
        }

        /// <summary>Applies the request of from and returns the payload of the result, if any.</summary>
        private XmppXElement Apply(Jid from, Client.Iq iq, List<Client.Message> events)
        {
            string user = from.Bare;
            bool set = iq.Type == IqType.Set;
            var pubSub = iq.Query as PS.PubSub;
            var owner = iq.Query as Owner.PubSub;
            if (pubSub == null && owner == null)
                throw new Refused(ErrorCondition.ServiceUnavailable, ErrorType.Cancel);

            if (pubSub != null && set && pubSub.Create != null)
            {
                // No name: an instant node, named by the service.
                string name = pubSub.Create.Node ?? Guid.NewGuid().ToString("N");
                if (nodes.ContainsKey(name))
                    throw new Refused(ErrorCondition.Conflict, ErrorType.Cancel);
                var node = new Node { Name = name };
                node.Affiliations[user] = PS.AffiliationType.Owner;
                if (pubSub.Configure != null && pubSub.Configure.XData != null)
                    Configure(node, pubSub.Configure.XData);
                nodes.Add(name, node);
                return new PS.PubSub { Create = new PS.Create { Node = name } };
            }

            if (pubSub != null && set && pubSub.Subscribe != null)
            {
                Node node = Find(pubSub.Subscribe.Node);
                Jid jid = pubSub.Subscribe.Jid;
                // Only the requester's own Jids may be subscribed (jids-mismatch).
                if (jid == null || jid.Bare != user)
                    throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
                if (node.AffiliationOf(user) == PS.AffiliationType.Outcast)
                    throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
                Subscription subscription = node.Subscriptions.FirstOrDefault(s => s.Jid.ToString() == jid.ToString());
                if (subscription == null)
                {
                    subscription = new Subscription { Jid = jid, Id = Guid.NewGuid().ToString("N") };
                    node.Subscriptions.Add(subscription);
                }
                if (node.AffiliationOf(user) == PS.AffiliationType.None)
                    node.Affiliations[user] = PS.AffiliationType.Member;
                return new PS.PubSub { Subscription = Fill(new PS.Subscription { Node = node.Name }, subscription) };
            }

            if (pubSub != null && set && pubSub.Unsubscribe != null)
            {
                PS.Unsubscribe unsubscribe = pubSub.Unsubscribe;
                Node node = Find(unsubscribe.Node);
                if (unsubscribe.Jid == null || unsubscribe.Jid.Bare != user)
                    throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
                Subscription subscription = node.Subscriptions.FirstOrDefault(s => s.Jid.ToString() == unsubscribe.Jid.ToString());
                if (subscription == null)
                    throw new Refused(ErrorCondition.UnexpectedRequest, ErrorType.Cancel);
                if (unsubscribe.SubId != null && unsubscribe.SubId != subscription.Id)
                    throw new Refused(ErrorCondition.NotAcceptable, ErrorType.Modify);
                node.Subscriptions.Remove(subscription);
                return null;
            }

            if (pubSub != null && set && pubSub.Publish != null)
            {
                Node node = Publisher(pubSub.Publish.Node, user);
                var published = new PS.Publish { Node = node.Name };
                var notified = new Event.Items { Node = node.Name };
                foreach (PS.Item item in pubSub.Publish.Elements<PS.Item>())
                {
                    // An item without an id gets one; an item with a known id replaces it.
                    string id = item.Id ?? Guid.NewGuid().ToString("N");
                    var stored = new PS.Item { Id = id };
                    stored.Add(item.Elements());
                    node.Items[id] = stored;
                    published.AddItem(new PS.Item { Id = id });
                    var notice = new Event.Item { Id = id };
                    if (node.Config[DeliverPayloads] == True)
                        notice.Add(item.Elements());
                    notified.Add(notice);
                }
                Notify(node, new Event.Event { Items = notified }, events);
                return new PS.PubSub { Publish = published };
            }

            if (pubSub != null && set && pubSub.Retract != null)
            {
                Node node = Publisher(pubSub.Retract.Node, user);
                List<string> ids = pubSub.Retract.Elements<PS.Item>().Select(i => i.Id).ToList();
                if (ids.Count == 0 || ids.Contains(null))
                    throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
                if (ids.Any(id => !node.Items.ContainsKey(id)))
                    throw new Refused(ErrorCondition.ItemNotFound, ErrorType.Cancel);
                var notified = new Event.Items { Node = node.Name };
                foreach (string id in ids)
                {
                    node.Items.Remove(id);
                    notified.Add(new Event.Retract { Id = id });
                }
                if (node.Config[NotifyRetract] == True)
                    Notify(node, new Event.Event { Items = notified }, events);
                return null;
            }

            if (pubSub != null && !set && pubSub.Subscriptions != null)
            {
                // The requester's own subscriptions, to one node or to all.
                string name = pubSub.Subscriptions.Node;
                var list = new PS.Subscriptions { Node = name };
                foreach (Node node in name == null ? nodes.Values.ToList() : new List<Node> { Find(name) })
                    foreach (Subscription subscription in node.Subscriptions.Where(s => s.Jid.Bare == user))
                        list.Add(Fill(new PS.Subscription { Node = node.Name }, subscription));
                return new PS.PubSub { Subscriptions = list };
            }

            if (owner != null && owner.Configure != null)
            {
                Node node = Owned(owner.Configure.Node, user);
                if (!set)
                    return new Owner.PubSub { Configure = new Owner.Configure { Node = node.Name, XData = node.Form(FormType.Form) } };
                Data form = owner.Configure.XData;
                if (form == null)
                    throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
                if (form.Type == FormType.Cancel)
                    return null;
                Configure(node, form);
                if (node.Config[NotifyConfig] == True)
                {
                    var configuration = new Event.Configuration { Node = node.Name };
                    if (node.Config[DeliverPayloads] == True)
                        configuration.Add(node.Form(FormType.Result));
                    Notify(node, new Event.Event { Configuration = configuration }, events);
                }
                return null;
            }

            if (owner != null && !set && owner.Subscriptions != null)
            {
                Node node = Owned(owner.Subscriptions.Node, user);
                var list = new Owner.Subscriptions { Node = node.Name };
                foreach (Subscription subscription in node.Subscriptions)
                    list.Add(Fill(new Owner.Subscription(), subscription));
                return new Owner.PubSub { Subscriptions = list };
            }

            if (owner != null && owner.Affiliations != null)
            {
                Node node = Owned(owner.Affiliations.Node, user);
                if (!set)
                {
                    var list = new Owner.Affiliations { Node = node.Name };
                    foreach (KeyValuePair<string, PS.AffiliationType> pair in node.Affiliations)
                        list.AddAffiliation(new Owner.Affiliation { Jid = new Jid(pair.Key), AffiliationType = pair.Value });
                    return new Owner.PubSub { Affiliations = list };
                }
                // All or nothing: the changes apply to a copy, which must keep an owner.
                var changed = new Dictionary<string, PS.AffiliationType>(node.Affiliations);
                foreach (Owner.Affiliation affiliation in owner.Affiliations.GetAffiliations())
                {
                    if (affiliation.Jid == null)
                        throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
                    changed[affiliation.Jid.Bare] = affiliation.AffiliationType;
                    if (affiliation.AffiliationType == PS.AffiliationType.None)
                        changed.Remove(affiliation.Jid.Bare);
                }
                if (!changed.ContainsValue(PS.AffiliationType.Owner))
                    throw new Refused(ErrorCondition.NotAcceptable, ErrorType.Modify);
                node.Affiliations = changed;
                // An outcast loses its subscriptions.
                node.Subscriptions.RemoveAll(s => node.AffiliationOf(s.Jid.Bare) == PS.AffiliationType.Outcast);
                return null;
            }

            if (owner != null && set && owner.Delete != null)
            {
                Node node = Owned(owner.Delete.Node, user);
                nodes.Remove(node.Name);
                if (node.Config[NotifyDelete] == True)
                    Notify(node, new Event.Event { Delete = new Event.Delete { Node = node.Name } }, events);
                return null;
            }

            if (owner != null && set && owner.Purge != null)
            {
                Node node = Owned(owner.Purge.Node, user);
                node.Items.Clear();
                if (node.Config[NotifyRetract] == True)
                    Notify(node, new Event.Event { Purge = new Event.Purge { Node = node.Name } }, events);
                return null;
            }

            // Any request not matched above, including retrieving a node's items, is refused here
            // with feature-not-implemented, whereas a XEP-0060 service that supports item
            // retrieval answers it with the stored items.
            throw new Refused(ErrorCondition.FeatureNotImplemented, ErrorType.Cancel);
        }

        private Node Find(string name)
        {
            Node node;
            if (name == null || !nodes.TryGetValue(name, out node))
                throw new Refused(ErrorCondition.ItemNotFound, ErrorType.Cancel);
            return node;
        }

        private Node Owned(string name, string user)
        {
            Node node = Find(name);
            if (node.AffiliationOf(user) != PS.AffiliationType.Owner)
                throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
            return node;
        }

        private Node Publisher(string name, string user)
        {
            Node node = Find(name);
            PS.AffiliationType affiliation = node.AffiliationOf(user);
            if (affiliation != PS.AffiliationType.Owner && affiliation != PS.AffiliationType.Publisher)
                throw new Refused(ErrorCondition.Forbidden, ErrorType.Auth);
            return node;
        }

        /// <summary>Takes the known fields of a submitted form; booleans must be booleans.</summary>
        private static void Configure(Node node, Data form)
        {
            if (form.Type != FormType.Submit)
                throw new Refused(ErrorCondition.BadRequest, ErrorType.Modify);
            var config = new Dictionary<string, string>(node.Config);
            foreach (Field field in form.GetFields().Where(f => f.Var != null && config.ContainsKey(f.Var)))
            {
                string value = field.GetValue() ?? "";
                if (field.Var != Title && value != True && value != False)
                    throw new Refused(ErrorCondition.NotAcceptable, ErrorType.Modify);
                config[field.Var] = value;
            }
            node.Config = config;
        }

        private static T Fill<T>(T element, Subscription subscription) where T : Matrix.Xmpp.Base.Subscription
        {
            element.Jid = subscription.Jid;
            element.Id = subscription.Id;
            element.SubscriptionState = PS.SubscriptionState.Subscribed;
            return element;
        }

        /// <summary>One event message to each subscribed Jid of the node.</summary>
        private void Notify(Node node, Event.Event notification, List<Client.Message> events)
        {
            foreach (Jid jid in node.Subscriptions.Select(s => s.Jid).GroupBy(j => j.ToString()).Select(g => g.First()))
            {
                var message = new Client.Message { To = jid, From = new Jid(Service) };
                message.Add(notification);
                events.Add(message);
            }
        }

        public override void AddDiscoInfo(Jid jid, Disco.Info info)
        {
            if (jid.ToString() != Service)
                return;
            lock (nodes)
            {
                if (info.Node != null && !nodes.ContainsKey(info.Node))
                    return;
                info.AddIdentity(new Disco.Identity(info.Node == null ? "service" : "leaf", "pubsub"));
            }
            // Only the two protocol namespaces are listed, not the per-feature entries (such as
            // publish or create-nodes) that a XEP-0060 service advertises for what it supports.
            info.AddFeature(new Disco.Feature(new PS.PubSub().Name.NamespaceName));
            info.AddFeature(new Disco.Feature(new Owner.PubSub().Name.NamespaceName));
        }

        public override void AddDiscoItems(Jid jid, Disco.Items items)
        {
            if (items.Node != null)
                return;
            if (jid.ToString() == Server.Domain)
                items.AddItem(new Disco.Item { Jid = new Jid(Service) });
            else if (jid.ToString() == Service)
                lock (nodes)
                    foreach (string name in nodes.Keys)
                        items.AddItem(new Disco.Item { Jid = jid, Node = name });
        }
    }
}
