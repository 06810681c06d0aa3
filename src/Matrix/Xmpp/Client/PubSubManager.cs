/*
 * Builds and sends XEP-0060 publish-subscribe requests on behalf of an XmppClient and raises an
 * event for incoming pubsub event messages. Each operation has a family of overloads that fill the
 * missing callback and state arguments with null and funnel into one full overload. That overload
 * asks the matching *Stanza method for the request and hands it to SendIq together with the
 * callback and state. The *Stanza methods only build the Iq and never send it, so a caller can
 * inspect or change the request before sending it another way. Owner operations (node
 * configuration, subscriber and affiliation lists, deletion and purge) are built on PubSubOwnerIq,
 * and the rest use PubSubIq. HandleMessage raises OnEvent only for messages that carry a pubsub
 * event element, and ignores everything else.
 */
using System;

using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;


using Matrix.Xmpp.PubSub;

using ps = Matrix.Xmpp.PubSub.Owner;

using System.ComponentModel;

namespace Matrix.Xmpp.Client
{
	[ToolboxItem(true)]
	public partial class PubSubManager : Matrix.Xmpp.Base.Manager
	{
		/// <summary>
		/// Stores the client that HandleMessage later uses to raise OnEvent; with a null client, an
		/// event message arriving while a handler is attached would fail with a
		/// NullReferenceException.
		/// </summary>
		public PubSubManager( XmppClient xmppClient)
		{
			this.XmppClient = xmppClient;
		}

		/// <summary>
		/// Raised with this manager as sender and the unchanged MessageEventArgs of the incoming
		/// message; the message is known to contain a pubsub Event child.
		/// </summary>
		public event EventHandler<MessageEventArgs> OnEvent;

		// instant node
		#region << CreateInstantNode >>
        public void CreateInstantNode(Jid to)
        {
            // Sends the instant node request with no callback and no state.
            CreateInstantNode(to, null, null);
        }

        /// <param name="to">service jid</param>
		public void CreateInstantNode(Jid to, EventHandler<IqEventArgs> cb)
		{
            CreateInstantNode(to, cb, null);
		}

        /// <param name="to">service jid</param>
        public void CreateInstantNode(Jid to, EventHandler<IqEventArgs> cb, object state)
        {
            // The request is built first and then sent, so any change to the stanza format belongs
            // in CreateInstantNodeStanza and applies to all three overloads.
            Iq iq = CreateInstantNodeStanza(to);

            SendIq(iq, cb, state);
        }

        /// <summary>
        /// The Create child gets no Node name, which asks the service to choose the node id itself;
        /// an empty Configure is sent alongside it.
        /// </summary>
        public Iq CreateInstantNodeStanza(Jid to)
        {
            PubSubIq iq = new PubSubIq();
            iq.Type = IqType.Set;
            iq.To = to;

            iq.PubSub.Create = new Create();
            iq.PubSub.Configure = new Configure();

            return iq;
        }

        #endregion

		// CreateNode
		#region << CreateNode >>
		public void CreateNode(Jid to, string node)
		{
			// Passes a null configuration, which CreateNodeStanza replaces with an empty
			// Configure.
			CreateNode(to, node, null, null, null);
		}

        /// <summary>
        /// Default node if service supports creation of node with default configuration
        /// </summary>
		public void CreateNode(Jid to, string node, EventHandler<IqEventArgs> cb)
		{
			CreateNode(to, node, null, cb, null);
		}

		public void CreateNode(Jid to, string node, EventHandler<IqEventArgs> cb, object state)
		{
			CreateNode(to, node, null, cb, state);
		}

		public void CreateNode(Jid to, string node, Configure config)
		{
			CreateNode(to, node, config, null, null);
		}

		public void CreateNode(Jid to, string node, Configure config, EventHandler<IqEventArgs>  cb)
		{
			CreateNode(to, node, config, cb, null);
		}

		public void CreateNode(Jid to, string node, Configure config, EventHandler<IqEventArgs>  cb, object state)
		{
            // Every CreateNode overload ends here, so the null-config rule in CreateNodeStanza
            // applies to all of them.
            Iq iq = CreateNodeStanza(to, node, config);

            SendIq(iq, cb, state);
		}

        public Iq CreateNodeStanza(Jid to, string node, Configure config)
        {
            // Guarantees that the request always carries a configure element: an empty one when
            // the caller gave none, otherwise the caller's own object.
            if (config == null)
                config = new Configure();

            PubSubIq iq    = new PubSubIq();
            iq.Type  = IqType.Set;
            iq.To    = to;

            Matrix.Xmpp.PubSub.PubSub pubSub   = iq.PubSub;
            // The Create child carries the requested node name; a null name gives the same shape
            // as CreateInstantNodeStanza.
            Create nodeCreate = new Create();
            nodeCreate.Node = node;
            pubSub.Create   = nodeCreate;
            iq.PubSub.Configure = config;
            return iq;
        }
		#endregion

		#region RequestNodeConfiguration
		public void RequestNodeConfiguration(Jid to, string node)
		{
			RequestNodeConfiguration(to, node, null, null);
		}

		public void RequestNodeConfiguration(Jid to, string node, EventHandler<IqEventArgs> cb)
		{
			RequestNodeConfiguration(to, node, cb, null);
		}

		public void RequestNodeConfiguration(Jid to, string node, EventHandler<IqEventArgs> cb, object state)
		{
            Iq iq = RequestNodeConfigurationStanza(to, node);

            SendIq(iq, cb, state);
		}

        /// <summary>
        /// A get in the owner namespace whose configure element names only the node, asking the
        /// service for that node's current configuration.
        /// </summary>
        public Iq RequestNodeConfigurationStanza(Jid to, string node)
        {
            PubSubOwnerIq iq    = new PubSubOwnerIq();
            iq.Type  = IqType.Get;
            iq.To    = to;

            ps.PubSub pubSub    = iq.PubSub;
            ps.Configure configure = new ps.Configure();
            configure.Node = node;
            pubSub.Configure = configure;
            return iq;              
        }
		#endregion


		#region SubmitNodeConfiguration
		public void SubmitNodeConfiguration(Jid to, string node, Matrix.Xmpp.XData.Data form)
		{
			SubmitNodeConfiguration(to, node, form, null, null);
		}

		public void SubmitNodeConfiguration(Jid to, string node, Matrix.Xmpp.XData.Data form, EventHandler<IqEventArgs> cb)
		{
			SubmitNodeConfiguration(to, node, form, cb, null);
		}

		/// <summary>
		/// Submits the node configuration to a pubsub service.
		/// </summary>
		public void SubmitNodeConfiguration(Jid to, string node, Matrix.Xmpp.XData.Data form, EventHandler<IqEventArgs> cb, object state)
		{
            Iq iq = SubmitNodeConfigurationStanza(to, node, form);

            SendIq(iq, cb, state);
		}

        /// <summary>
        /// The same owner configure element as RequestNodeConfigurationStanza, but sent as a set
        /// and with the filled-in XData form attached.
        /// </summary>
        public Iq SubmitNodeConfigurationStanza(Jid to, string node, Matrix.Xmpp.XData.Data data)
        {
            PubSubOwnerIq iq = new PubSubOwnerIq();
            iq.Type = IqType.Set;
            iq.To = to;

            ps.PubSub pubSub = iq.PubSub;
            ps.Configure configure = new ps.Configure();
            configure.Node = node;
            configure.XData = data;
            pubSub.Configure = configure;
            return iq;
        }
		#endregion

		#region RequestSubscriptions
		public void RequestSubscriptions(Jid to, string node)
		{
			RequestSubscriptions(to, node, null);
		}

		public void RequestSubscriptions(Jid to, string node, EventHandler<IqEventArgs> cb)
		{
			RequestSubscriptions(to, node, cb, null);
		}

		public void RequestSubscriptions(Jid to, string node, EventHandler<IqEventArgs> cb, object state)
		{
            Iq iq = RequestSubscriptionsStanza(to, node);

            SendIq(iq, cb, state);
		}

        /// <summary>
        /// Uses the user namespace, so it asks for the requester's own subscriptions, limited to
        /// the given node.
        /// </summary>
        public Iq RequestSubscriptionsStanza(Jid to, string node)
        {
            PubSubIq iq = new PubSubIq();
            iq.Type = IqType.Get;
            iq.To = to;

            Matrix.Xmpp.PubSub.PubSub pubSub = iq.PubSub;
            Subscriptions subs = new Subscriptions();
            subs.Node = node;
            pubSub.Subscriptions = subs;
            return iq;
        }
		#endregion

        #region RequestAllSubscriptions


        public void RequestAllSubscriptions(Jid to)
        {
            RequestAllSubscriptions(to, null);
        }

        public void RequestAllSubscriptions(Jid to, EventHandler<IqEventArgs> cb)
        {
            RequestAllSubscriptions(to, cb, null);
        }      

        public void RequestAllSubscriptions(Jid to, EventHandler<IqEventArgs> cb, object state)
        {
            Iq iq = RequestAllSubscriptionsStanza(to);

            SendIq(iq, cb, state);
        }

        /// <summary>
        /// Unlike RequestSubscriptionsStanza, no node is set, so the request covers the requester's
        /// subscriptions across the whole service.
        /// </summary>
        public Iq RequestAllSubscriptionsStanza(Jid to)
        {
            PubSubIq iq = new PubSubIq();
            iq.Type = IqType.Get;
            iq.To = to;

            iq.PubSub.Subscriptions = new Subscriptions();

            return iq;
        }
        #endregion

		#region RequestSubscriptionsList
		public void RequestSubscriptionsList(Jid to, string node)
		{
			RequestSubscriptionsList(to, node, null, null);
		}

		public void RequestSubscriptionsList(Jid to, string node, EventHandler<IqEventArgs> cb)
		{
			RequestSubscriptionsList(to, node, cb, null);
		}

		public void RequestSubscriptionsList(Jid to, string node, EventHandler<IqEventArgs> cb, object state)
		{
            Iq iq = RequestSubscriptionsListStanza(to, node);

            SendIq(iq, cb, state);
		}

        /// <summary>
        /// Uses the owner namespace, so the reply lists the node's subscribers rather than the
        /// requester's own subscriptions.
        /// </summary>
        public Iq RequestSubscriptionsListStanza(Jid to, string node)
        {
            PubSubOwnerIq iq = new PubSubOwnerIq();
            iq.Type = IqType.Get;
            iq.To = to;

            ps.PubSub pubSub = iq.PubSub;
            ps.Subscriptions subs = new ps.Subscriptions();
            subs.Node = node;
            pubSub.Subscriptions = subs;
            return iq;
        }
		#endregion

		#region RequestAffiliationsList
		public void RequestAffiliationsList(Jid to, string node)
		{
			RequestAffiliationsList(to, node, null, null);
		}

		public void RequestAffiliationsList(Jid to, string node, EventHandler<IqEventArgs> cb)
		{
			RequestAffiliationsList(to, node, cb, null);
		}

		public void RequestAffiliationsList(Jid to, string node, EventHandler<IqEventArgs> cb, object state)
		{
            Iq iq = RequestAffiliationsListStanza(to, node);

            SendIq(iq, cb, state);
		}

        /// <summary>
        /// An owner-namespace get for the list of entities affiliated with the node.
        /// </summary>
        public Iq RequestAffiliationsListStanza(Jid to, string node)
        {
            PubSubOwnerIq iq = new PubSubOwnerIq();
            iq.Type = IqType.Get;
            iq.To = to;

            ps.PubSub pubSub = iq.PubSub;
            ps.Affiliations affiliations = new ps.Affiliations();
            affiliations.Node = node;
            pubSub.Affiliations = affiliations;
            return iq;     
        }
		#endregion

		#region ModifyAffiliationsList
		public void ModifyAffiliationsList(Jid to, string node, ps.Affiliation affiliation)
		{
			ModifyAffiliationsList(to, node, affiliation, null, null);
		}

		public void ModifyAffiliationsList(Jid to, string node, ps.Affiliation affiliation, EventHandler<IqEventArgs> cb)
		{
			ModifyAffiliationsList(to, node, affiliation, cb, null);
		}

		public void ModifyAffiliationsList(Jid to, string node, ps.Affiliation affiliation, EventHandler<IqEventArgs> cb, object state)
		{
            // Wraps the single affiliation in a one-element array so that both the single and
            // array forms share ModifyAffiliationsStanza.
            ModifyAffiliationsList(to, node, new ps.Affiliation[] { affiliation }, cb, state);
		}

        public void ModifyAffiliationsList(Jid to, string node, ps.Affiliation[] affiliations)
        {
            ModifyAffiliationsList(to, node, affiliations, null, null);
        }


        public void ModifyAffiliationsList(Jid to, string node, ps.Affiliation[] affiliations, EventHandler<IqEventArgs> cb)
        {
            ModifyAffiliationsList(to, node, affiliations, cb, null);
        }

        public void ModifyAffiliationsList(Jid to, string node, ps.Affiliation[] affiliations, EventHandler<IqEventArgs> cb, object state)
        {
            Iq iq = ModifyAffiliationsStanza(to, node, affiliations);

            SendIq(iq, cb, state);
        }

        /// <summary>
        /// Affiliations are added in array order. An empty array yields an affiliations element
        /// with no entries, and a null array throws a NullReferenceException in the foreach loop.
        /// </summary>
        public Iq ModifyAffiliationsStanza(Jid to, string node, ps.Affiliation[] affiliations)
        {
            ps.Affiliations a = new ps.Affiliations();
            a.Node = node;

            foreach (ps.Affiliation aff in affiliations)
            {
                a.AddAffiliation(aff);
            }

            // The request is created after the child is filled, and assigning
            // iq.PubSub.Affiliations attaches the finished element.
            PubSubOwnerIq iq = new PubSubOwnerIq();
            iq.Type = IqType.Set;
            iq.To = to;
            iq.PubSub.Affiliations = a;

            return iq;
        }
		#endregion

		#region Delete node
		public void DeleteNode(Jid to,  string node)
		{
			DeleteNode(to, node, null, null);
		}

		public void DeleteNode(Jid to,  string node, EventHandler<IqEventArgs> cb)
		{
			DeleteNode(to, node, cb, null);
		}

		public void DeleteNode(Jid to,  string node, EventHandler<IqEventArgs> cb, object state)
		{
            Iq iq = DeleteNodeStanza(to, node);

            SendIq(iq, cb, state);
		}

        /// <summary>
        /// An owner-namespace set whose delete element names the node to remove.
        /// </summary>
        public Iq DeleteNodeStanza(Jid to, string node)
        {
            PubSubOwnerIq iq = new PubSubOwnerIq();
            iq.Type = IqType.Set;
            iq.To = to;

            ps.PubSub pubSub = iq.PubSub;
            ps.Delete delnode = new ps.Delete();
            delnode.Node = node;
            pubSub.Delete = delnode;

            return iq;
        }
		#endregion

		#region Subscribe

        /// <summary>
        /// The to argument is the pubsub service, and jid is the entity being subscribed.
        /// </summary>
        public void Subscribe(Jid to, string node, Jid jid)
        {
            Subscribe(to, node, jid, null, null);
        }

        
        public void Subscribe(Jid to, string node, Jid jid, EventHandler<IqEventArgs> cb)
        {
            Subscribe(to, node, jid, cb, null);
        }


        public void Subscribe(Jid to, string node, Jid jid, EventHandler<IqEventArgs> cb, object state)
        {
            // Every Subscribe overload ends here with the same service, node and subscriber.
            Iq iq = SubscribeStanza(to, node, jid);

            SendIq(iq, cb, state);
        }

        /// <summary>
        /// A user-namespace set with a subscribe element that carries both the node and the
        /// subscribing jid.
        /// </summary>
        public Iq SubscribeStanza(Jid to, string node, Jid jid)
        {
            PubSubIq iq = new PubSubIq();
            iq.To = to;
            iq.Type = IqType.Set;

            Matrix.Xmpp.PubSub.PubSub pubSub = iq.PubSub;
            Subscribe subscribe = new Subscribe();
            subscribe.Node = node;
            subscribe.Jid = jid;
            pubSub.Subscribe = subscribe;
            return iq;
        }
		#endregion

		#region Unsubscribe
        public void Unsubscribe(Jid to, string node, Jid jid)
        {
            // The overloads without a subId pass null for it; note that in the full overloads
            // subId comes before jid.
            Unsubscribe(to, node, null, jid, null, null);
        }

        public void Unsubscribe(Jid to, string node, string subId, Jid jid)
        {
            Unsubscribe(to, node, subId, jid, null, null);
        }

        public void Unsubscribe(Jid to, string node, Jid jid, EventHandler<IqEventArgs> cb)
        {
            Unsubscribe(to, node, null, jid, cb, null);
        }

        public void Unsubscribe(Jid to, string node, string subId, Jid jid, EventHandler<IqEventArgs> cb)
        {
            Unsubscribe(to, node, subId, jid, cb, null);
        }

        public void Unsubscribe(Jid to, string node, Jid jid, EventHandler<IqEventArgs> cb, object state)
        {
            Unsubscribe(to, node, null, jid, cb, state);
        }


        public void Unsubscribe(Jid to, string node, string subId, Jid jid, EventHandler<IqEventArgs> cb, object state)
        {
            // Every Unsubscribe overload ends here; the subId passed in is either the caller's or
            // null.
            Iq iq = UnsubscribeStanza(to, node, subId, jid);

            SendIq(iq, cb, state);
        }

        public Iq UnsubscribeStanza(Jid to, string node, Jid jid)
        {
            // Passes a null subId, so the unsubscribe element names only the node and the jid.
            return UnsubscribeStanza(to, node, null, jid);
        }

        /// <summary>
        /// The subId is set even when null, which lets a caller pick one subscription when the same
        /// jid holds several on a node.
        /// </summary>
        public Iq UnsubscribeStanza(Jid to, string node, string subId, Jid jid)
        {
            PubSubIq iq = new PubSubIq();
            iq.To = to;
            iq.Type = IqType.Set;

            Matrix.Xmpp.PubSub.PubSub pubSub   = iq.PubSub;
            Unsubscribe unsubscribe = new Unsubscribe();
            unsubscribe.Node = node;
            unsubscribe.Jid = jid;
            unsubscribe.SubId = subId;
            pubSub.Unsubscribe = unsubscribe;
            return iq;     
        }
		#endregion

		#region << PublishItem >>
		/// <summary>
		/// Publishes an item to the given node.
		/// </summary>
		/// <param name="to">The PubSub service to publish the item to.</param>
		/// <param name="node">The node to publish the item to.</param>
		/// <param name="item">The Item to publish.</param>
		public void PublishItem(Jid to, string node, Item item)
		{
			PublishItem(to, node, item, null, null);
		}

		/// <summary>
		/// Publishes an item to the given node.
		/// </summary>
		/// <param name="to">The PubSub service to publish the item to.</param>
		/// <param name="node">The node to publish the item to.</param>
		/// <param name="item">The Item to publish.</param>
		public void PublishItem(Jid to, string node, Item  item, EventHandler<IqEventArgs>  cb)
		{
			PublishItem(to, node, item, cb, null);
		}

		/// <summary>
		/// Publishes an item to the given node.
		/// </summary>
		/// <param name="to">The PubSub service to publish the item to.</param>
		/// <param name="node">The node to publish the item to.</param>
		/// <param name="item">The Item to publish.</param>
		public void PublishItem(Jid to, string node, Item  item, EventHandler<IqEventArgs>  cb, object state)
		{
            // Wraps the single item in a one-element array and reuses PublishItemsStanza, so
            // single and batch publishing build identical stanzas.
            Iq iq = PublishItemsStanza(to, node, new Item[1] { item });
			
			SendIq(iq, cb, state);
		}


        public Iq PublishItemStanza(Jid to, string node, Item item)
        {
            // Same wrapping as PublishItem, but it returns the request without sending it.
            return PublishItemsStanza(to, node, new Item[1] { item });
        }
		#endregion

		#region << PublishItems >>
		/// <summary>
		/// Publishes one or multiple items to the given node.
		/// </summary>
		/// <param name="to">The PubSub service to publish the item to.</param>
		/// <param name="node">The node to publish the item to.</param>
		/// <param name="item">An array of Item to publish.</param>
		public void PublishItems(Jid to, string node, Item[] item)
		{
			PublishItems(to, node, item, null, null);
		}

		/// <summary>
		/// Publishes one or multiple items to the given node.
		/// </summary>
		/// <param name="to">The PubSub service to publish the item to.</param>
		/// <param name="node">The node to publish the item to.</param>
		/// <param name="item">An array of Item to publish.</param>
		public void PublishItems(Jid to, string node, Item[] item, EventHandler<IqEventArgs>  cb)
		{
			PublishItems(to, node, item, cb, null);
		}

		/// <summary>
		/// Publishes one or multiple items to the given node.
		/// </summary>
		/// <param name="to">The PubSub service to publish the item to.</param>
		/// <param name="node">The node to publish the item to.</param>
		/// <param name="item">An array of Item to publish.</param>
		public void PublishItems(Jid to, string node, Item[] item, EventHandler<IqEventArgs>  cb, object state)
		{
            Iq iq = PublishItemsStanza(to, node, item);

			SendIq(iq, cb, state);
		}

        /// <summary>
        /// Items are added in array order to one publish element. An empty array sends a publish
        /// with no items, and a null array throws a NullReferenceException in the foreach loop.
        /// </summary>
        public Iq PublishItemsStanza(Jid to, string node, Item[] items)
        {
            PubSubIq iq = new PubSubIq();
            iq.To = to;
            iq.Type = IqType.Set;

            Publish publish = new Publish();
            publish.Node = node;

            foreach (Item itm in items)
            {
                publish.AddItem(itm);
            }

            iq.PubSub.Publish = publish;

            return iq;
        }
		#endregion

		#region << Retract >>
        
		public void RetractItem(Jid to, string node, string itemId)
		{
            RetractItem(to, node, itemId, null, null);
		}

		public void RetractItem(Jid to, string node, string itemId, EventHandler<IqEventArgs> cb)
		{
            RetractItem(to, node, itemId, cb, null);
        }

		public void RetractItem(Jid to, string node, string itemId, EventHandler<IqEventArgs> cb, object state)
		{
            // A single id is wrapped in a one-element array and goes through RetractItemsStanza.
            Iq iq = RetractItemsStanza(to, node, new string[1] { itemId });

			SendIq(iq, cb, state);
		}

        public Iq RetractItemStanza(Jid to, string node, string itemId)
        {
            // Returns the same stanza as RetractItem would send, without sending it.
            return RetractItemsStanza(to, node, new string[1] { itemId });
        }
		#endregion

		#region << Retract >>
		public void RetractItems(Jid to, string node, string[] itemIds)
		{
			RetractItems(to, node, itemIds, null, null);
		}

		public void RetractItems(Jid to, string node, string[] itemIds, EventHandler<IqEventArgs> cb)
		{
            RetractItems(to, node, itemIds, cb, null);
		}

		public void RetractItems(Jid to, string node, string[] itemIds, EventHandler<IqEventArgs> cb, object state)
		{
            Iq iq = RetractItemsStanza(to, node, itemIds);

			SendIq(iq, cb, state);
		}

        /// <summary>
        /// Each id becomes a new Item with only its Id set; for example, {"a","b"} produces one
        /// retract element holding two items with ids a and b. A null array throws a
        /// NullReferenceException in the foreach loop.
        /// </summary>
        public Iq RetractItemsStanza(Jid to, string node, string[] itemIds)
        {
            PubSubIq iq = new PubSubIq();
            iq.To = to;
            iq.Type = IqType.Set;

            Retract retract = new Retract();
            retract.Node = node;

            foreach (string itemid in itemIds)
            {
                Item item = new Item();
                item.Id = itemid;
                retract.AddItem(item);
            }

            iq.PubSub.Retract = retract;

            return iq;
        }
		#endregion

		#region PurgeNode
        public void PurgeNode(Jid to, string node)
        {
            PurgeNode(to, node, null, null);
        }

        public void PurgeNode(Jid to, string node, EventHandler<IqEventArgs> cb)
        {
            PurgeNode(to, node, cb, null);
        }

        public void PurgeNode(Jid to, string node, EventHandler<IqEventArgs> cb, object state)
        {
            // Every PurgeNode overload ends here.
            Iq iq = PurgeNodeStanza(to, node);

            SendIq(iq, cb, state);
        }


        /// <summary>
        /// An owner-namespace set that asks the service to remove all items from the node.
        /// </summary>
        public Iq PurgeNodeStanza(Jid to, string node)
        {
            PubSubOwnerIq iq = new PubSubOwnerIq();
            iq.To = to;
            iq.Type = IqType.Set;
            // The Purge child is not constructed here and is read right after Type is set to
            // Purge, so keep the Type assignment before the Node assignment.
            iq.PubSub.Type = ps.PubSubOwnerType.Purge;

            iq.PubSub.Purge.Node = node;
            return iq;
        }
		#endregion

		/// <summary>
		/// Filters incoming messages: only those with a pubsub Event child are forwarded, and all
		/// others are dropped silently.
		/// </summary>
		override internal void HandleMessage(object sender, MessageEventArgs e)
		{
			if (e.Message.Element<Matrix.Xmpp.PubSub.Event.Event>() != null)
			{
                // The null check skips dispatch when no handler is attached; the event is then
                // raised through the client's InvokeWithEventArgs rather than being invoked
                // directly.
                if( OnEvent != null)
				    XmppClient.InvokeWithEventArgs(OnEvent, this, e);
			}
		}

		/// <summary>
		/// This manager reacts only to messages; iq and presence traffic are ignored through these
		/// empty overrides.
		/// </summary>
		override internal void HandleIq(object sender, IqEventArgs e) { }
		override internal void HandlePresence(object sender, PresenceEventArgs e) { }
	}
}
