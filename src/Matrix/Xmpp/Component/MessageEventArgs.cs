/*
 * Event data that wraps a received Message stanza for handlers; the settable property lets a
 * handler swap the message the args carry.
 */
using System;
using Matrix.Xmpp.Client;
using Matrix.Xml;

namespace Matrix.Xmpp.Component
{
    public class MessageEventArgs : EventArgs
    {
        private Message message = null;

        public MessageEventArgs(Message msg)
        {
            message = msg;
        }

        public Message Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
    }
}
