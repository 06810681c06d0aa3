using System;
using System.Collections.Generic;
using System.Threading;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;

namespace Matrix
{
    /// <summary>
    /// Pairs outgoing IQs with their result or error replies by id, and calls each callback once.
    /// </summary>
    public class IqFilter : StanzaFilter
    {
        /// <summary>
        /// Creates a new IqFilter
        /// </summary>
        /// <param name="con">XmppClient object.</param>
        public IqFilter(XmppClient con)
        {
            client = con;
            client.OnIq += CheckStanza;
        }

        ///<summary>
        /// Gets called when there is new XML.
        ///</summary>
        private void CheckStanza(object sender, IqEventArgs e)
        {
            // A handler that already claimed the reply takes precedence.
            if (e.Handled) {
                return;
            }
            Iq iq = e.Iq;

            if (iq == null) {
                return;
            }

            // Only replies are matched. Get and set requests pass through.
            if (iq.Type != IqType.Error && iq.Type != IqType.Result) {
                return;
            }

            string id = iq.Id;

            // Without an id the reply cannot be matched.
            if (string.IsNullOrEmpty(id)) {
                return;
            }

            // grab the callback
            lock (syncRoot) {
                if (idCallbacks.ContainsKey(id))
                {
                    PendingAck tag = idCallbacks[id];
                    // Removing the entry before the callback runs means a repeated reply with the
                    // same id is ignored.
                    idCallbacks.Remove(id);

                    // apply the state object to the event args
                    e.State = tag.State;

                    // set our event handled
                    e.Handled = true;

                    // invoke the callback
                    try
                    {
                        // The callback runs while the lock is held, so it must not wait on another
                        // thread that calls SendIq.
                        tag.IqHandler(this, e);
                    }
                    catch (Exception)
                    {
                        // If the callback throws, the reply is marked unhandled so that other
                        // handlers can see it. The entry is already removed.
                        e.Handled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Send an IQ with a delegate. When an result iq with a matching id comes in, the delegate gets invoked
        /// </summary>
        /// <param name="iq">The iq stanza.</param>
        /// <param name="callback">Callback that is called when a matching iq result arrives.</param>
        /// <param name="state">State object that is passed to the callback.</param>
        public void SendIq(Iq iq, EventHandler<IqEventArgs> callback, object state)
        {
            if (callback != null)
            {
                PendingAck cbTag = new PendingAck();
                cbTag.IqHandler = callback;
                cbTag.State = state;

                lock (syncRoot)
                {
                    // Add throws if the id is already pending, so every outstanding IQ needs a
                    // distinct id. The entry is registered before sending so that a fast reply
                    // cannot be missed.
                    idCallbacks.Add(iq.Id, cbTag);
                }
            }

            client.Send(iq);
        }

        /// <summary>
        /// Send an IQ with a delegate. When an result iq with a matching id comes in, the delegate gets invoked
        /// </summary>
        /// <param name="iq">The iq stanza.</param>
        /// <param name="cb">The callback.</param>
        public void SendIq(Iq iq, EventHandler<IqEventArgs> cb)
        {
            SendIq(iq, cb, null);
        }

        /// <summary>
        /// Send an IQ and waits until there is a response.
        /// Do not use in a single thread app, or you'll lock your application.
        /// </summary>
        /// <param name="iq">The iq stanza.</param>
        /// <returns>The iq result stanza or null if no result came in.</returns>
        public Iq SendIqSynchronous(Iq iq)
        {
            // 5 sec. timeout as default
            return SendIqSynchronous(iq, 5000);
        }

        /// <summary>
        /// Send an IQ and waits until there is a response.
        /// Do not use in a single thread app, or you'll lock your application.
        /// </summary>
        /// <param name="iq">The iq stanza.</param>
        /// <param name="timeout">Timeout in milliseconds to wait for the response. Default value is 5000 ms</param>
        /// <returns></returns>
        public Iq SendIqSynchronous(Iq iq, int timeout)
        {
            // The result is held by this call alone, so concurrent synchronous calls on one
            // filter each get their own reply.
            Iq result = null;
            using AutoResetEvent waitResultArrived = new AutoResetEvent(false);

            SendIq(iq, (sender, e) => { result = e.Iq; OnSynchroneIqResult(sender, e); }, waitResultArrived);

            // On timeout the pending entry is dropped, so a late reply is not handed to this call.
            if (!waitResultArrived.WaitOne(timeout))
            {
                lock (syncRoot)
                {
                    // remove the object, we are not interested in any
                    // upcoming nodes
                    if (idCallbacks.ContainsKey(iq.Id))
                        idCallbacks.Remove(iq.Id);
                }
                return null;
            }
            return result;
                
        }

        /// <summary>
        /// Generic callback which is used to wait for a synchrone stanza.
        /// The state object must contain the AutoResetEvent
        /// </summary>        
        private void OnSynchroneIqResult(object sender, IqEventArgs e)
        {
            // The caller stores the result before this sets the event, so that the waiting thread
            // reads it after waking.
            AutoResetEvent are = e.State as AutoResetEvent;
            if (are != null)
                are.Set();       
        }
    }
}
