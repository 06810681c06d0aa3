/*
 * Holds one registration: handlers for XPath, iq, message, presence or ack events, with state,
 * sequence, comparer, name, priority and a once-only flag. XPathFilter stores one per expression
 * and removes it after a match when OnceOnly is set.
 */
using System;
using System.Collections.Generic;

internal sealed class PendingAck
{
	internal EventHandler<Matrix.XPathEventArgs> XPathHandler;
	internal EventHandler<Matrix.Xmpp.Client.IqEventArgs> IqHandler;
	internal EventHandler<Matrix.Xmpp.Client.MessageEventArgs> MessageHandler;
	internal EventHandler<Matrix.Xmpp.Client.PresenceEventArgs> PresenceHandler;
	internal EventHandler<Matrix.Xmpp.StreamManagement.Ack.AckEventArgs> AckHandler;
	internal object State;
	internal int Seq;
	internal IComparer<Matrix.Jid> Comparer;
	internal string Name;
	internal bool OnceOnly;
	internal int Priority;
}
