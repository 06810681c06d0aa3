using System;

namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// Provides a simple, basic service and client discovery protocol for Jabber.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class DiscoManager : Matrix.Xmpp.Base.Manager
    {
        /// <summary>
        /// Constructor, sets AutoReplyToDiscoInfo to false.
        /// </summary>
        public DiscoManager()
        {
            AutoReplyToDiscoInfo = false;
        }

        /// <summary>
        /// Constructor, sets AutoReplyToDiscoInfo to false.
        /// </summary>
        /// <param name="xmppClient">XmppClient instance</param>
        public DiscoManager(XmppClient xmppClient)
        {
            AutoReplyToDiscoInfo = false;
            XmppClient = xmppClient;
        }

        /// <summary>
        /// Fired when a service discovery information request is received.
        /// Use AutoReplyToDiscoInfo to send a default response.
        /// </summary>
        [System.ComponentModel.Category("Service Discovery")]
        public event System.EventHandler<Matrix.Xmpp.Disco.DiscoIqEventArgs> OnDiscoInfoRequest;

        /// <summary>
        /// Fired when a service discovery information response is received.
        /// </summary>
        [System.ComponentModel.Category("Service Discovery")]
        public event System.EventHandler<Matrix.Xmpp.Disco.DiscoIqEventArgs> OnDiscoInfoResult;

        /// <summary>
        /// Fired when a service discovery information response is received with an Error.
        /// </summary>
        [System.ComponentModel.Category("Service Discovery")]
        public event System.EventHandler<Matrix.Xmpp.Disco.DiscoIqEventArgs> OnDiscoInfoError;

        /// <summary>
        /// Fired when a service discovery items request is received.
        /// </summary>
        [System.ComponentModel.Category("Service Discovery")]
        public event System.EventHandler<Matrix.Xmpp.Disco.DiscoIqEventArgs> OnDiscoItemsRequest;

        /// <summary>
        /// Fired when a service discovery items response is received.
        /// </summary>
        [System.ComponentModel.Category("Service Discovery")]
        public event System.EventHandler<Matrix.Xmpp.Disco.DiscoIqEventArgs> OnDiscoItemsResult;

        /// <summary>
        /// Fired when a service discovery items response is received with an Error.
        /// </summary>
        [System.ComponentModel.Category("Service Discovery")]
        public event System.EventHandler<Matrix.Xmpp.Disco.DiscoIqEventArgs> OnDiscoItemsError;

        /// <summary>
        /// A key value storage for disco information data.<br />
        /// Used for consistency and entity checks.<br />
        /// If no storage is set, a MemoryStorage is used.
        /// </summary>
        public Matrix.IO.Cache.IKeyValueStorage<Matrix.Xmpp.Disco.Info> CapsStorage
        {
            get
            {
                if (capsStorage == null)
                    capsStorage = new Matrix.IO.Cache.MemoryStorage<Matrix.Xmpp.Disco.Info>();
                return capsStorage;
            }
            set { capsStorage = value; }
        }
        private Matrix.IO.Cache.IKeyValueStorage<Matrix.Xmpp.Disco.Info> capsStorage;

        #region AutoReplyToDiscoInfo
        /// <summary>
        /// If this is true, service discovery info requests will be automatically replied to
        /// with the identities and features of this manager.
        /// </summary>
        public bool AutoReplyToDiscoInfo
        {
            get { return autoReplyToDiscoInfo; }
            set { autoReplyToDiscoInfo = value; }
        }
        private bool autoReplyToDiscoInfo;
        #endregion

        #region AutoSendCaps
        /// <summary>
        /// If this is true, generated presences will have a caps
        /// child that identities this application uniquely.  This is useful for
        /// exchanging service discovery information in a decentralized manner.
        /// </summary>
        public bool AutoSendCaps
        {
            get { return autoSendCaps; }
            set { autoSendCaps = value; }
        }
        private bool autoSendCaps;
        #endregion

        #region AutoDiscover
        /// <summary>
        /// If this is true, entity capability requests will be sent to
        /// the entities, based on the supplied caps child in presence and stream features.
        /// The information is stored in CapsStorage.
        /// </summary>
        public bool AutoDiscover
        {
            get { return autoDiscover; }
            set { autoDiscover = value; }
        }
        private bool autoDiscover;
        #endregion

        #region Node
        /// <summary>
        /// A string value indicating the node used for capabilities generation.
        /// </summary>
        public string Node
        {
            get { return node; }
            set { node = value; }
        }
        private string node;
        #endregion

        #region Caps
        /// <summary>
        /// Gets the caps element to identity the application.  This is used in presences, stream features and
        /// service discovery data, allowing entity/consistency checks.  Use AddFeature and AddIdentity for modifications.
        /// </summary>
        /// <value>The caps.</value>
        public Matrix.Xmpp.Capabilities.Caps Caps
        {
            // A new Caps is built on every read, so callers never share or mutate a cached
            // element; the version always reflects the current features and identities.
            get
            {
                Matrix.Xmpp.Capabilities.Caps c = new Matrix.Xmpp.Capabilities.Caps();
                c.Hash = "sha-1";
                c.Version = GetCapsHash();
                // Node is set only when configured; otherwise the caps element carries no node.
                if (Node != null)
                    c.Node = Node;    
                return c;
            }
        }
        #endregion

        /// <summary>
        /// Adds a feature to the application features list.
        /// This is used to automatically reply feature requests.
        /// </summary>
        /// <param name="feature"></param>
        public void AddFeature(string feature)
        {
            if (features.Contains(feature))
                return;

            features.Add(feature);
            capsHashChanged = true;
        }

        /// <summary>
        /// Removes a feature from the application features list.
        /// </summary>
        /// <param name="feature"></param>
        public void RemoveFeature(string feature)
        {
            // Removing a feature that is not present leaves capsHashChanged untouched, so the
            // cached hash is kept.
            if (!features.Contains(feature))
                return;

            features.Remove(feature);
            capsHashChanged = true;
        }

        /// <summary>
        /// Clears the features list.
        /// </summary>
        public void ClearFeatures()
        {
            // Clearing always marks the hash stale, even when the list was already empty; the next
            // GetCapsHash call then recomputes it.
            features.Clear();
            capsHashChanged = true;
        }

        /// <summary>
        /// Adds the given identity to the list of identities.  These are used for 
        /// capabilities generation.
        /// </summary>
        /// <param name="identity"></param>
        public void AddIdentity(Matrix.Xmpp.Disco.Identity identity)
        {
            // Duplicate detection relies on List.Contains, which uses the identity's Equals; if
            // that is reference equality, two equal-looking identities both get added.
            if (identities.Contains(identity))
                return;
            identities.Add(identity);
            capsHashChanged = true;
        }

        /// <summary>
        /// Removes the given identity from the identy list.
        /// </summary>
        /// <param name="identity"></param>
        public void RemoveIdentity(Matrix.Xmpp.Disco.Identity identity)
        {
            if (!identities.Contains(identity))
                return;
            identities.Remove(identity);
            capsHashChanged = true;
        }

        /// <summary>
        /// Clears the identity list.
        /// </summary>
        public void ClearIdenties()
        {
            // Always marks the hash stale, even if the list was already empty.
            identities.Clear();
            capsHashChanged = true;
        }

        /// <summary>
        /// Computes the entity caps hash from the current added features and identities.
        /// Call AddFeature and AddIdentify to modify this manager's identity and capabilities.
        /// </summary>
        /// <returns>The caps hash string.</returns>
        public string GetCapsHash()
        {
            // The hash is rebuilt only after a change to features or identities; capsHashChanged
            // starts true so the first call always computes it.
            if (capsHashChanged == false)
                return hash;

            // A throwaway Info is filled with identities first, then features, so BuildHash sees
            // the same content that SendDiscoInfoResult advertises.
            Matrix.Xmpp.Disco.Info di = new Matrix.Xmpp.Disco.Info();

            foreach (Matrix.Xmpp.Disco.Identity i in identities)
                di.AddIdentity(i);

            foreach (string s in features)
                di.AddFeature(new Matrix.Xmpp.Disco.Feature(s));

            hash = Matrix.Xmpp.Capabilities.Caps.BuildHash(di);
            capsHashChanged = false;
            // The temporary Info is emptied once the hash string is taken; only the string is
            // kept.
            di.RemoveAll();
            return hash;
        }

        #region DiscoverInformation
        public void DiscoverInformation(Matrix.Jid to)
        {
            DiscoverInformation(to, null, null, null, null);
        }

        public void DiscoverInformation(Matrix.Jid to, Matrix.Jid from)
        {
            DiscoverInformation(to, from, null, null, null);
        }

        public void DiscoverInformation(Matrix.Jid to, EventHandler<IqEventArgs> cb)
        {
            DiscoverInformation(to, null, null, cb, null);
        }

        public void DiscoverInformation(Matrix.Jid to, Matrix.Jid from, EventHandler<IqEventArgs> cb)
        {
            DiscoverInformation(to, from, null, cb, null);
        }

        public void DiscoverInformation(Matrix.Jid to, EventHandler<IqEventArgs> cb, object state)
        {
            DiscoverInformation(to, null, null, cb, state);
        }

        public void DiscoverInformation(Matrix.Jid to, Matrix.Jid from, EventHandler<IqEventArgs> cb, object state)
        {
            DiscoverInformation(to, from, null, cb, state);
        }

        public void DiscoverInformation(Matrix.Jid to, string node)
        {
            DiscoverInformation(to, null, node, null, null);
        }

        public void DiscoverInformation(Matrix.Jid to, Matrix.Jid from, string node)
        {
            DiscoverInformation(to, from, node, null, null);
        }

        public void DiscoverInformation(Matrix.Jid to, string node, EventHandler<IqEventArgs> cb)
        {
            DiscoverInformation(to, null, node, cb, null);
        }

        public void DiscoverInformation(Matrix.Jid to, Matrix.Jid from, string node, EventHandler<IqEventArgs> cb)
        {
            DiscoverInformation(to, from, node, cb, null);
        }

        public void DiscoverInformation(Matrix.Jid to, string node, EventHandler<IqEventArgs> cb, object state)
        {
            DiscoverInformation(to, null, node, cb, state);
        }

        public void DiscoverInformation(Matrix.Jid to, Matrix.Jid from, string node, EventHandler<IqEventArgs> cb, object state)
        {
            // All DiscoverInformation overloads end here; a null cb or state is passed through
            // unchanged to the iq filter.
            Iq iq = GetDiscoInfoIq(to, from, node);
            
            SendIq(iq, cb, state);
        }

        private Iq GetDiscoInfoIq(Matrix.Jid to, Matrix.Jid from, string node)
        {
            DiscoInfoIq diq = new DiscoInfoIq
            {
                To = to,
                Type = Matrix.Xmpp.IqType.Get
            };
            
            if (from != null)
                diq.From = from;
            
            // A null or empty node sends a plain info query to the entity; a node targets a
            // specific node such as "node#ver" for caps checks.
            if (!string.IsNullOrEmpty(node))
                diq.Info.Node = node;

            return diq;
        }
        #endregion
        
        #region DiscoverItems
        public void DiscoverItems(Matrix.Jid to)
        {
            DiscoverItems(to, null, null, null, null);
        }

        public void DiscoverItems(Matrix.Jid to, Matrix.Jid from)
        {
            DiscoverItems(to, from, null, (System.EventHandler<Matrix.Xmpp.Client.IqEventArgs>)null);
        }

        public void DiscoverItems(Matrix.Jid to, System.EventHandler<Matrix.Xmpp.Client.IqEventArgs> cb)
        {
            DiscoverItems(to, null, null, cb, null);
        }

        public void DiscoverItems(Matrix.Jid to, Matrix.Jid from, System.EventHandler<Matrix.Xmpp.Client.IqEventArgs> cb)
        {
            DiscoverItems(to, from, null, cb, null);
        }

        public void DiscoverItems(Matrix.Jid to, System.EventHandler<Matrix.Xmpp.Client.IqEventArgs> cb, object state)
        {
            DiscoverItems(to, null, null, cb, state);
        }

        public void DiscoverItems(Matrix.Jid to, Matrix.Jid from, System.EventHandler<Matrix.Xmpp.Client.IqEventArgs> cb, object state)
        {
            DiscoverItems(to, from, null, cb, state);
        }

        public void DiscoverItems(Matrix.Jid to, string node)
        {
            DiscoverItems(to, null, node, null, null);
        }

        public void DiscoverItems(Matrix.Jid to, Matrix.Jid from, string node)
        {
            DiscoverItems(to, from, node, null, null);
        }

        public void DiscoverItems(Matrix.Jid to, string node, EventHandler<IqEventArgs> cb)
        {
            DiscoverItems(to, null, node, cb, null);
        }

        public void DiscoverItems(Matrix.Jid to, Matrix.Jid from, string node, EventHandler<IqEventArgs> cb)
        {
            DiscoverItems(to, from, node, cb, null);
        }

        public void DiscoverItems(Matrix.Jid to, string node, EventHandler<IqEventArgs> cb, object state)
        {
            DiscoverItems(to, null, node, cb, state);
        }

        public void DiscoverItems(Matrix.Jid to, Matrix.Jid from, string node, EventHandler<IqEventArgs> cb, object state)
        {
            Iq iq = GetDiscoItemsIq(to, from, node);

            SendIq(iq, cb, state);
        }

        private Iq GetDiscoItemsIq(Matrix.Jid to, Matrix.Jid from, string node)
        {
            DiscoItemsIq diq = new DiscoItemsIq
            {
                Type = Matrix.Xmpp.IqType.Get,
                To = to
            };
            
            if(from != null)
                diq.From = from;

            // Same rule as for info queries: an empty node is treated as no node.
            if (!string.IsNullOrEmpty(node))
                diq.Items.Node = node;

            return diq;
        }
        #endregion
        
        private void SendIq(Iq iq, System.EventHandler<IqEventArgs> eventHandler, object state)
        {
            // Sending needs a client; every discovery call throws here if XmppClient was never
            // set.
            if (XmppClient == null)
                throw new PropertyNotSetException("XmppClient is null");

            XmppClient.IqFilter.SendIq(iq, eventHandler, state);
        }


        /// <summary>
        /// Per-connection state is reset so the next session records the server jid and stream caps
        /// afresh and may retry the one server discovery.
        /// </summary>
        internal override void HandleClose(object sender, EventArgs e)
        {
            serverJid = null;
            serverCaps = null;
            requestedCaps = false;
        }

        internal override void HandleStreamFeatures(object sender, StanzaEventArgs e)
        {
            Matrix.Xmpp.Stream.StreamFeatures sf = e.Stanza as Matrix.Xmpp.Stream.StreamFeatures;
            if (sf == null)
                return;

            // Only the first stream features seen in a session set caps; later features are
            // ignored until disconnect.
            if (serverCaps == null)
                serverCaps = sf.Caps;
        }

        internal override void HandleStreamHeader(object sender, StanzaEventArgs e)
        {
            Matrix.Xmpp.Base.Stream s = e.Stanza as Matrix.Xmpp.Base.Stream;
            if (s == null)
                return;

            // The first stream start's From is kept as the server jid used for server-side caps
            // discovery.
            if (serverJid == null)
                serverJid = s.From;
        }

        internal override void HandlePresence(object sender, PresenceEventArgs e)
        {
            if (!AutoDiscover)
                return;

            Matrix.Xmpp.Capabilities.Caps c = e.Presence.Caps;

            // A caps child without a hash or a version is skipped, so only hashed caps with an
            // uncached version trigger a query.
            if (c != null)
            {
                if ((c.Hash != null) && (c.Version != null) && !CapsStorage.Contains(c.Version))
                {
                    // The caps element is passed as state so OnDiscoInfoIq can check the reply
                    // against this version; for node "n" and version "abc" the query node is
                    // "n#abc".
                    DiscoverInformation(e.Presence.From, c.Node + '#' + c.Version, OnDiscoInfoIq, c);
                }
            }

            // attempt one server-side discovery
            if ((serverCaps != null) && !requestedCaps && (serverCaps.Hash != null) && !CapsStorage.Contains(serverCaps.Version))
            {
                // The flag is set before sending so later presences do not repeat the server
                // query, even if this one fails or is never cached.
                requestedCaps = true;
                DiscoverInformation(serverJid, serverCaps.Node + '#' + serverCaps.Version, OnDiscoInfoIq, serverCaps);
            }       
        }

        #region << OnDiscoInfoIq >>
        private void OnDiscoInfoIq(object sender, Matrix.Xmpp.Client.IqEventArgs e)
        {
            // Locks the storage instance returned by CapsStorage; replacing CapsStorage while
            // replies are pending means different callbacks lock different objects.
            lock (CapsStorage)
            {
                if (e.Iq.Type == Xmpp.IqType.Result)
                {
                    // State is always the Caps passed by HandlePresence, so c is the
                    // advertised caps this reply must match.
                    Matrix.Xmpp.Capabilities.Caps c = e.State as Matrix.Xmpp.Capabilities.Caps;

                    if (e.Iq.Query is Xmpp.Disco.Info)
                    {
                        Xmpp.Disco.Info info = e.Iq.Query as Xmpp.Disco.Info;

                        // Verify that the entity's supplied hash actually matches. With an unknown
                        // algorithm the info cannot be checked, so it is not cached under the
                        // version that other entities may share.
                        if (c.HashAlgorithm != Matrix.Crypt.Hash.HashAlgorithms.Unknown)
                        {
                            try
                            {
                                // The reply is cached only when rehashing it with the advertised
                                // algorithm gives the advertised version; failed hashing leaves
                                // nothing cached.
                                string v = Matrix.Xmpp.Capabilities.Caps.BuildHash(info, c.HashAlgorithm);
                                if (v == c.Version)
                                {
                                    if (!CapsStorage.Contains(c.Version))
                                        CapsStorage.Add(c.Version, info);
                                }                                
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            
        }
        #endregion

        internal override void HandleBeforeSendPresence(object sender, PresenceEventArgs e)
        {
            if (!AutoSendCaps)
                return;
            // Replaces any caps already on the outgoing presence with freshly built ones.
            e.Presence.Caps = Caps;
        }


        internal override void HandleIq(object sender, IqEventArgs e)
        {
            switch (e.Iq.Type)
            {
                case Matrix.Xmpp.IqType.Get:
                    // The request event fires before any automatic reply, so handlers see every
                    // info request whether or not AutoReplyToDiscoInfo is set.
                    if (e.Iq.Query is Matrix.Xmpp.Disco.Info)
                    {
                        if (OnDiscoInfoRequest != null)
                            XmppClient.InvokeWithEventArgs(OnDiscoInfoRequest, this, new Matrix.Xmpp.Disco.DiscoIqEventArgs(e.Iq, e.Iq.Query as Matrix.Xmpp.Disco.Info));

                        if (AutoReplyToDiscoInfo)
                            SendDiscoInfoResult(e.Iq);
                    }
                    else if((OnDiscoItemsRequest != null) && (e.Iq.Query is Matrix.Xmpp.Disco.Items))
                    {
                        XmppClient.InvokeWithEventArgs(OnDiscoItemsRequest, this, new Matrix.Xmpp.Disco.DiscoIqEventArgs(e.Iq, e.Iq.Query as Matrix.Xmpp.Disco.Items));
                    }
                    break;

                case Matrix.Xmpp.IqType.Result:
                    // Result and error events fire only for the query type matching a subscribed
                    // handler; others are ignored.
                    if ((OnDiscoInfoResult != null) && (e.Iq.Query is Matrix.Xmpp.Disco.Info))
                    {
                        XmppClient.InvokeWithEventArgs(OnDiscoInfoResult, this, new Matrix.Xmpp.Disco.DiscoIqEventArgs(e.Iq, e.Iq.Query as Matrix.Xmpp.Disco.Info));
                    }
                    else if((OnDiscoItemsResult != null) && (e.Iq.Query is Matrix.Xmpp.Disco.Items))
                    {
                        XmppClient.InvokeWithEventArgs(OnDiscoItemsResult, this, new Matrix.Xmpp.Disco.DiscoIqEventArgs(e.Iq, e.Iq.Query as Matrix.Xmpp.Disco.Items));
                    }
                    break;

                case Matrix.Xmpp.IqType.Error:
                    if ((OnDiscoInfoError != null) && (e.Iq.Query is Matrix.Xmpp.Disco.Info))
                    {
                        XmppClient.InvokeWithEventArgs(OnDiscoInfoError, this, new Matrix.Xmpp.Disco.DiscoIqEventArgs(e.Iq, e.Iq.Query as Matrix.Xmpp.Disco.Info));
                    }
                    else if ((OnDiscoItemsError != null) && (e.Iq.Query is Matrix.Xmpp.Disco.Items))
                    {
                        XmppClient.InvokeWithEventArgs(OnDiscoItemsError, this, new Matrix.Xmpp.Disco.DiscoIqEventArgs(e.Iq, e.Iq.Query as Matrix.Xmpp.Disco.Items));
                    }
                    break;
            }
        }


        private void SendDiscoInfoResult(Iq iq)
        {
            Matrix.Xmpp.Disco.Info di = iq.Query as Matrix.Xmpp.Disco.Info;

            // A query with no node, or with our own "Node#hash" node, gets our identities and
            // features; any other node gets item-not-found.
            if ((di.Node == null) || (di.Node == GetNode()))
            {
                DiscoInfoIq diq = new DiscoInfoIq
                {
                    Type = Matrix.Xmpp.IqType.Result,
                    To = iq.From,
                    Id = iq.Id,
                    Info =
                    {
                        Node = di.Node
                    }
                };
                
                foreach (Matrix.Xmpp.Disco.Identity item in identities)
                    diq.Info.AddIdentity(item);
                foreach (string item in features)
                    diq.Info.AddFeature(new Matrix.Xmpp.Disco.Feature(item));

                XmppClient.Send(diq);
            }
            else
            {
                DiscoInfoIq diq = new DiscoInfoIq
                {
                    Type = Matrix.Xmpp.IqType.Error,
                    To = iq.From,
                    Id = iq.Id,
                    Info =
                    {
                        Node = di.Node
                    },
                    Error = new Matrix.Xmpp.Client.Error(Matrix.Xmpp.Base.ErrorCondition.ItemNotFound)
                };

                XmppClient.Send(diq);
            }
        }

        private string GetNode()
        {
            // With no Node configured there is no matching node, so any node-specific query is
            // answered with an error.
            if (Node != null)
                return Node + '#' + GetCapsHash();    
            return null;
        }



        private readonly System.Collections.Generic.List<string> features = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<Matrix.Xmpp.Disco.Identity> identities = new System.Collections.Generic.List<Matrix.Xmpp.Disco.Identity>();
        private string hash;
        /// <summary>
        /// Starts true so the first GetCapsHash call computes the hash instead of returning null.
        /// </summary>
        private bool capsHashChanged = true;

        private Matrix.Jid serverJid;
        private Matrix.Xmpp.Capabilities.Caps serverCaps; // stream features
        private bool requestedCaps;
    }
}
