using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;

using Matrix.Xmpp.Client;

namespace Matrix
{
	/// <summary>
	/// Event data for a match: Stanza is the incoming stanza and Result is the element that the
	/// query selected from it.
	/// </summary>
	public class XPathEventArgs : StanzaEventArgs
	{
		public XPathEventArgs() : base(null)
		{
		}

		/// <summary>
		/// The result of the XPath query.
		/// </summary>
		public Xml.XmppXElement Result { get; set; }
	}

	/// <summary>
	/// Runs every registered XPath expression against each incoming iq, message and presence
	/// stanza, and calls that expression's handler when it selects an element.
	/// </summary>
	public class XPathFilter : StanzaFilter
	{
		private readonly XmlNamespaceManager xnm = null;
		
		private readonly NameTable nametable = new NameTable();

		private readonly XDocument virtualDoc = new XDocument();

		
		/// <summary>
		/// Subscribes to the client's iq, presence and message events; the namespace manager is
		/// built on this filter's own name table.
		/// </summary>
		public XPathFilter(XmppClient con)
		{
			xnm = new XmlNamespaceManager(nametable);
			client = con;
			client.OnIq += new EventHandler<IqEventArgs>(xmppClient_OnIq);
			client.OnPresence += new EventHandler<PresenceEventArgs>(xmppClient_OnPresence);
			client.OnMessage += new EventHandler<MessageEventArgs>(xmppClient_OnMessage);
		}

		#region << Event Handler >>
		/// <summary>
		/// Skips all XPath work while no expression is registered.
		/// </summary>
		void xmppClient_OnIq(object sender, IqEventArgs e)
		{
			if (idCallbacks.Count > 0)
				ProcessIq(e.Iq);
		}

		void xmppClient_OnMessage(object sender, MessageEventArgs e)
		{
			if (idCallbacks.Count > 0)
				ProcessMessage(e.Message);
		}

		void xmppClient_OnPresence(object sender, PresenceEventArgs e)
		{
			if (idCallbacks.Count > 0)
				ProcessPresence(e.Presence);
		}
		#endregion
		
		void ProcessIq(Xml.XmppXElement xmppXElement)
		{			
			lock (syncRoot)
			{
				// add the element to our virtual document so we can use our document
				// as a XPathNavigator and query the element with XPath via the extension methods
				virtualDoc.Add(xmppXElement);
				try
				{
				
					// Keys and values are copied first so once-only entries can be removed from
					// idCallbacks inside the loop. Keys and Values of one dictionary copy in the same
					// order, so helpers[i] belongs to expressions[i].
					PendingAck[] helpers = new PendingAck[idCallbacks.Count];
					string[] expressions = new string[idCallbacks.Count];

					idCallbacks.Values.CopyTo(helpers, 0);
					idCallbacks.Keys.CopyTo(expressions, 0);

					for (int i = 0; i < helpers.Length; i++)
					{
						string expression = expressions[i];
						object result = null;
						try
						{
							// A query that throws is reported through the client's OnError and counts
							// as no match; the remaining expressions still run.
							result = virtualDoc.XPathSelectElement(expression, xnm);
						}
						catch (Exception ex)
						{						
							client.RaiseErrorException(client, ex);
						}
						// Only an XmppXElement result fires the handler; any other result is ignored.
						if ((result != null) && (result is Xml.XmppXElement))
						{
							PendingAck helper = helpers[i];
							helper.XPathHandler(this, new XPathEventArgs { Stanza = xmppXElement, Result = result as Xml.XmppXElement, State = helper.State });

							if (helper.OnceOnly)
							{
								idCallbacks.Remove(expression);
							}
						}
					}
				}
				finally
				{
					// An XDocument holds only one root element, so the stanza is removed here, even when
					// a handler throws, or the next Add throws.
					virtualDoc.Nodes().Remove();
				}
			}
		}

		/// <summary>
		/// Same steps as ProcessIq, applied to message stanzas.
		/// </summary>
		void ProcessMessage(Xml.XmppXElement xmppXElement)
		{
			lock (syncRoot)
			{
				virtualDoc.Add(xmppXElement);
				try
				{

					PendingAck[] helpers = new PendingAck[idCallbacks.Count];
					string[] expressions = new string[idCallbacks.Count];

					idCallbacks.Values.CopyTo(helpers, 0);
					idCallbacks.Keys.CopyTo(expressions, 0);

					for (int i = 0; i < helpers.Length; i++)
					{
						string expression = expressions[i];
						object result = null;
						try
						{
							result = virtualDoc.XPathSelectElement(expression, xnm);
						}
						catch (Exception ex)
						{
							client.RaiseErrorException(client, ex);
						}
						if ((result != null) && (result is Xml.XmppXElement))
						{
							PendingAck helper = helpers[i];
							helper.XPathHandler(this, new XPathEventArgs { Stanza = xmppXElement, Result = result as Xml.XmppXElement, State = helper.State });

							if (helper.OnceOnly)
							{
								idCallbacks.Remove(expression);
							}
						}
					}
				}
				finally
				{
					virtualDoc.Nodes().Remove();
				}
			}
		}

		/// <summary>
		/// Same steps as ProcessIq, applied to presence stanzas.
		/// </summary>
		void ProcessPresence(Xml.XmppXElement xmppXElement)
		{
			
			lock (syncRoot)
			{
				virtualDoc.Add(xmppXElement);
				try
				{

					PendingAck[] helpers = new PendingAck[idCallbacks.Count];
					string[] expressions = new string[idCallbacks.Count];

					idCallbacks.Values.CopyTo(helpers, 0);
					idCallbacks.Keys.CopyTo(expressions, 0);

					for (int i = 0; i < helpers.Length; i++)
					{
						string expression = expressions[i];
						object result = null;
						try
						{
							result = virtualDoc.XPathSelectElement(expression, xnm);
						}
						catch (Exception ex)
						{
							client.RaiseErrorException(client, ex);
						}
						if ((result != null) && (result is Xml.XmppXElement))
						{
							PendingAck helper = helpers[i];
							helper.XPathHandler(this, new XPathEventArgs { Stanza = xmppXElement, Result = result as Xml.XmppXElement, State = helper.State });

							if (helper.OnceOnly)
							{
								idCallbacks.Remove(expression);
							}
						}
					}
				}
				finally
				{
					virtualDoc.Nodes().Remove();
				}
			}
		}

		/// <summary>
		/// An XmlNamespaceManager object that is used in conjunction with the XPath extension methods.
		/// </summary>
		public XmlNamespaceManager XmlNamespaceManager
		{
			// Prefixes used in expressions must be added to this manager before they are queried.
			get { return xnm; }
		}
		

		/// <summary>
		/// Adds a query expression.
		/// </summary>
		/// <param name="expression">XPath expression</param>
		/// <param name="callback">Method to call if the expression returns a XmppXElement</param>
		public bool Add(string expression, EventHandler<XPathEventArgs> callback)
		{
			// Registers a handler that stays until removed, with no state object.
			return Add(expression, callback, null, false);
		}

		/// <summary>
		/// Adds a query expression.
		/// </summary>
		/// <param name="expression">XPath expression</param>
		/// <param name="callback">Method to call if the expression returns a XmppXElement</param>
		public bool Add(string expression, EventHandler<XPathEventArgs> callback, object state)
		{
			return Add(expression, callback, state, false);
		}

		/// <summary>
		/// Adds a query expression.
		/// </summary>
		/// <param name="expression">XPath expression</param>
		/// <param name="callback">Method to call if the expression returns a result</param>
		/// <param name="onceAndForget">If set to <c>true</c> once the callback gets called the expression will be removed.</param>
		public bool Add(string expression, EventHandler<XPathEventArgs> callback, object state, bool onceAndForget)
		{
			lock (syncRoot)
			{
				// Returns false and keeps the existing entry when callback is null or the
				// expression is already registered. The expression text is the key, so two
				// spellings of one query are separate entries.
				if ((callback == null) || idCallbacks.ContainsKey(expression))
					return false;

				// With onceAndForget set, the entry is removed after its first match.
				PendingAck helper = new PendingAck { XPathHandler = callback, State = state, OnceOnly = onceAndForget };
				idCallbacks.Add(expression, helper);
				return true;
			}
		}

	}
}
