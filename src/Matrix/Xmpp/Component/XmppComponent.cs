/*
 * Runs an XMPP stream as an external component on port 5275 by default, answers the server's
 * stream header with a handshake, and turns incoming stanzas into events. Each parser callback
 * calls the base handler first and then acts. A returned Handshake element raises login, while a
 * stream error raises an auth or stream error and closes the stream. Message, Iq and Presence
 * stanzas are dropped when no handler is subscribed.
 */
using System;
using System.ComponentModel;

using Matrix;
using Matrix.Xmpp;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Client;


using Matrix.Xml;


namespace Matrix.Xmpp.Component
{
    [ToolboxItem(true)]
    public class XmppComponent : XmppStream
    {
        public XmppComponent() : base(StreamType.Component)
        {
            Port = 5275;
        }

        #region << Public Events >>

        [Category("XMPP Stanza")]
        public event EventHandler<PresenceEventArgs> OnPresence;

        [Category("XMPP Stanza")]
        public event EventHandler<MessageEventArgs> OnMessage;

        [Category("XMPP Stanza")]
        public event EventHandler<IqEventArgs> OnIq;

        #endregion

        #region << Public Properties >>

        /// <summary>
        /// The DefaultValue matches the value set in the constructor, so the designer treats 5275
        /// as unchanged.
        /// </summary>
        [System.ComponentModel.DefaultValue(5275)]
        public override int Port
        {
            get
            {
                return base.Port;
            }
            set
            {
                base.Port = value;
            }
        }
        #endregion

        #region << Private Methods >>
        protected override void XmppStreamParser_OnStreamStart(object sender, StanzaEventArgs e)
        {
            // The base handling runs first; the handshake is sent only when an incoming stream
            // header is present, because its id is hashed with Password.
            base.XmppStreamParser_OnStreamStart(sender, e);
            
            // send handshake          
            if (incomingStreamHeader != null)
                Send(new Handshake(incomingStreamHeader.Id, Password));
        }


        protected override void XmppStreamParser_OnStreamElement(object sender, StanzaEventArgs e)
        {
            base.XmppStreamParser_OnStreamElement(sender, e);
			
            // check if we got a stream error
            if (e.Stanza is Handshake) 
            {
                FireOnLogin();
            }
			else if (e.Stanza is Matrix.Xmpp.Stream.Error) 
            {
				Matrix.Xmpp.Stream.Error se = (Matrix.Xmpp.Stream.Error) e.Stanza;
				
				// Only NotAuthorized is treated as a failed handshake and raises the auth-error
				// event with empty SASL args; any other condition is reported as a stream error.
				if (se.Condition == Matrix.Xmpp.Stream.ErrorCondition.NotAuthorized)
				{
					FireOnAuthError(new SaslEventArgs());
				}
				else
				{
	                FireOnStreamError(se);                
				}
				
				// Close runs after either event, so handlers see the error before the stream
				// shuts.
				Close();
			}
            else if (e.Stanza is Matrix.Xmpp.Client.Message)
            {
                if (OnMessage != null)
                    InvokeWithEventArgs(OnMessage, this, new MessageEventArgs(e.Stanza as Message));
            }
            else if (e.Stanza is Matrix.Xmpp.Client.Iq)
            {
                if (OnIq != null)
                    InvokeWithEventArgs(OnIq, this, new IqEventArgs(e.Stanza as Iq));
            }
            else if (e.Stanza is Matrix.Xmpp.Client.Presence)
            {
                if (OnPresence != null)
                    InvokeWithEventArgs(OnPresence, this, new PresenceEventArgs(e.Stanza as Presence));
            }
        }


        protected override void XmppStreamParser_OnStreamEnd(object sender, EventArgs e)
        {
            base.XmppStreamParser_OnStreamEnd(sender, e);
        }


        protected override void XmppStreamParser_OnStreamError(object sender, ExceptionEventArgs e)
        {
            base.XmppStreamParser_OnStreamError(sender, e);
        }


        protected override void CleanupSession()
        {        
            base.CleanupSession();
        }       

        #endregion
     }
}
