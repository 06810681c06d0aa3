/*
 * Wraps one Message in event arguments, with a setter so handlers can replace it.
 */
using System;

namespace Matrix.Xmpp.Client
{
	public class MessageEventArgs : EventArgs
	{
		private Message message;

		public MessageEventArgs(Message msg)			
		{
			this.Message = msg;
		}

		public Message Message
		{
			get { return message; }
			set { message = value; }
		}
	}
}
