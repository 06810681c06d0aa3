/*
 * Links a component to one XmppClient and lets derived managers react to that client's traffic and
 * send stanzas through it. Setting XmppClient detaches the virtual handlers from the previous
 * client and attaches them to the new one, so only the current client can call them. In design
 * mode, the getter can find a client in the designer's container when none has been set. The send
 * helpers throw PropertyNotSetException when no client is available.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;

using Matrix.Xml;
using Matrix.Xmpp.Client;

namespace Matrix.Xmpp.Base
{
    [ToolboxItem(true)]
    public abstract class Manager : System.ComponentModel.Component
    {
        /// <summary>
        /// Backing field for XmppClient. In design mode the getter may fill it, so it can be
        /// non-null without the setter ever running.
        /// </summary>
        private  XmppClient xmppClient;

        #region << Properties >>

        public XmppClient XmppClient
        {
            get
            {
                // The lookup runs only in design mode and only while no client is set. It picks
                // the first XmppClient in the root component's container and caches it, so later
                // reads skip the search.
                if ((xmppClient == null) && DesignMode)
                {
                    // try getting the instance from a designed container
                    IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (host != null)
                    {
                        System.ComponentModel.Component rootComponent = host.RootComponent as System.ComponentModel.Component;
                        if (rootComponent != null)
                        {
                            foreach (System.ComponentModel.Component c in rootComponent.Container.Components)
                            {
                                if (c is XmppClient)
                                {
                                    xmppClient = c as XmppClient;
                                    return xmppClient;
                                }
                            }
                        }
                    }
                }

                return xmppClient;
            }
            set
            {
                // This reads the property, not the field, so in design mode a client found in the
                // container is also unsubscribed. Skipping this step would leave the old client
                // calling these handlers.
                if (XmppClient != null)
                {
                    XmppClient.OnMessage -= HandleMessage;
                    XmppClient.OnIq -= HandleIq;
                    XmppClient.OnPresence -= HandlePresence;
                    XmppClient.OnClose -= HandleClose;

                    XmppClient.OnBeforeSendPresence -= HandleBeforeSendPresence;
                    XmppClient.OnStreamFeatures -= HandleStreamFeatures;
                    XmppClient.OnStreamHeader -= HandleStreamHeader;
                }

                xmppClient = value;

                // The same seven events as above are subscribed, keeping attach and detach
                // symmetric.
                if (XmppClient != null)
                {
                    XmppClient.OnMessage += HandleMessage;
                    XmppClient.OnIq += HandleIq;
                    XmppClient.OnPresence += HandlePresence;
                    XmppClient.OnClose += HandleClose;

                    XmppClient.OnBeforeSendPresence += HandleBeforeSendPresence;
                    XmppClient.OnStreamFeatures += HandleStreamFeatures;
                    XmppClient.OnStreamHeader += HandleStreamHeader;
                }
            }
        }
        #endregion

        /// <summary>
        /// Every handler defaults to doing nothing, so a derived manager overrides only the events
        /// it needs.
        /// </summary>
        internal virtual void HandlePresence(object sender, PresenceEventArgs e)
        {
        }

        internal virtual void HandleMessage(object sender, MessageEventArgs e)
        {
        }

        internal virtual void HandleIq(object sender, IqEventArgs e)
        {
        }

        internal virtual void HandleClose(object sender, EventArgs e)
        {
        }

        internal virtual void HandleStreamHeader(object sender, StanzaEventArgs e)
        {
        }

        internal virtual void HandleStreamFeatures(object sender, StanzaEventArgs e)
        {
        }

        internal virtual void HandleBeforeSendPresence(object sender, PresenceEventArgs e)
        {
        }

        internal void SendIq(Client.Iq iq, EventHandler<IqEventArgs> handler, object state)
        {
            if (XmppClient != null)
            {
                // With a handler, the IQ goes through IqFilter, which receives the handler and
                // state alongside it. Without a handler, the IQ is sent directly.
                if (handler != null)
                    XmppClient.IqFilter.SendIq(iq, handler, state);
                else
                    XmppClient.Send(iq);
            }
            else
                throw new PropertyNotSetException("XmppClient");
        }

        internal void SendElement(XmppXElement element)
        {
            if (XmppClient != null)
                XmppClient.Send(element);
            else
                throw new PropertyNotSetException("XmppClient");
        }
    }
}
