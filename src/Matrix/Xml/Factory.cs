/*
 * Maps XML element names to XmppXElement subclasses, so a parser can turn each element it reads
 * into a typed object, and maps each subclass back to the name it was registered under.
 * RegisterElement fills two static dictionaries under one lock: a string key built from namespace
 * and local name that points to a type, and a type that points to its first XName. GetElement
 * rebuilds the same key, creates the registered type in the TypeGeneration mode, and falls back to
 * a plain XmppXElement when nothing matches. The static constructor registers the built-in set
 * before any member is used, so a caller's later registration replaces a built-in one with the
 * same key.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Matrix.Xml
{
	/// <summary>
	/// Holds only static state; every method works on the two shared dictionaries below, and
	/// GetElement also reads the generation mode.
	/// </summary>
	public class Factory
	{
		/// <summary>
		/// GetElement reads this creation mode on each call and it starts as Activator; a new value
		/// affects only elements created afterwards, since elements already built are not
		/// revisited.
		/// </summary>
		private static TypeGeneration typeGeneration = TypeGeneration.Activator;
		/// <summary>
		/// Keys are the strings built by GetName, so the same namespace and local name always land
		/// on the same entry. There is at most one type per key, and the last registration for a
		/// key wins. Every read and write happens inside lock (elementTypes), which also guards
		/// registeredNames.
		/// </summary>
		private static readonly Dictionary<string, Type> elementTypes = new Dictionary<string, Type>();
		/// <summary>
		/// The name each type was first registered under, which its parameterless constructor takes.
		/// </summary>
		private static readonly Dictionary<Type, XName> registeredNames = new Dictionary<Type, XName>();

		/// <summary>
		/// Specify how XmppXElements are instianced.
		/// </summary>
		public static TypeGeneration TypeGeneration
		{
			// Returns the shared mode without taking the dictionary lock; GetElement reads it
			// through this getter.
			get { return typeGeneration; }
			// A plain field write outside the lock that guards the dictionaries; GetElement also
			// reads the mode after releasing that lock.
			set { typeGeneration = value; }
		}

		/// <summary>
		/// Register a element implementation in the factory.
		/// </summary>
		/// <typeparam name="T">Element implemenation.</typeparam>
		/// <param name="localName">The element's uniuqe indentifier.</param>
		public static void RegisterElement<T>(string localName) where T : XmppXElement
		{
			// Delegates with an empty namespace. Because GetName concatenates, a later GetElement
			// with a null or empty ns builds the same key and finds this type.
			RegisterElement<T>(string.Empty, localName);
		}

		/// <summary>
		/// Stores typeof(T) under the GetName key. The constraint T : XmppXElement is what lets
		/// GetElement cast the created instance without a type check.
		/// </summary>
		public static void RegisterElement<T>(string ns, string localName) where T : XmppXElement
		{
			// The key is built before the lock is taken, since GetName only reads StringTable and
			// touches no shared dictionary.
			string name = GetName(ns, localName);

			// One lock covers both dictionaries, so a reader holding the same lock never sees a
			// key in one without the matching update in the other.
			lock (elementTypes)
			{
				// Override if one is registered.
				if (elementTypes.ContainsKey(name))
					elementTypes[name] = typeof(T);
				else
					elementTypes.Add(name, typeof(T));
				// Only the first name per type is kept. When a type is registered under two
				// namespaces, GetRegisteredName returns the first one, while both keys in
				// elementTypes still create that type. The namespace is coalesced to empty so that
				// a null ns gives a name with no namespace instead of passing null to XName.Get.
				if (!registeredNames.ContainsKey(typeof(T)))
					registeredNames.Add(typeof(T), XName.Get(localName, ns ?? string.Empty));
			}
		}

		/// <summary>
		/// The registered name of type, or of its nearest registered base type; null when none is.
		/// </summary>
		internal static XName GetRegisteredName(Type type)
		{
			// Takes the same lock as RegisterElement because registeredNames is written there
			// under it.
			lock (elementTypes)
			{
				// Walks from the type up through BaseType. For class D : C where only C is
				// registered, D misses, C hits, and C's name is returned. The walk ends after
				// object, whose BaseType is null, so an unregistered chain falls through. A null
				// argument skips the loop entirely.
				for (; type != null; type = type.BaseType)
					if (registeredNames.ContainsKey(type))
						return registeredNames[type];
			}
			// Reached with the lock released; callers must handle null for types with no
			// registered ancestor.
			return null;
		}

		/// <summary>
		/// Builds the dictionary key as a fixed head, then the namespace, then a fixed separator,
		/// then the local name. String concatenation treats a null ns as empty, so (null, "x") and
		/// ("", "x") give the same key, and ("a", "x") gives head + "a" + separator + "x".
		/// </summary>
		private static string GetName(string ns, string localName)
		{
			// Both fixed parts are fetched from StringTable on every call. They must come back
			// identical each time, or keys built at registration would stop matching the keys
			// built at lookup.
			string head = StringTable.GetString(674349546);
			string separator = StringTable.GetString(674349538);
			return head + ns + separator + localName;
		}

		/// <summary>
		/// Turns one parsed element name into an object: the registered type first, and a plain
		/// XmppXElement otherwise. An unregistered name therefore still yields an element rather
		/// than an error.
		/// </summary>
		public static XmppXElement GetElement(string prefix, string localName, string ns)
		{
			Type type = null;
			// Uses the same key format as RegisterElement. The default string comparer of the
			// dictionary is ordinal and case-sensitive, so ns and localName must match the
			// registered strings exactly for a hit.
			string name = GetName(ns, localName);

			// Only the lookup is locked. The instance is created after the lock is released, so a
			// slow constructor does not hold up registrations or other lookups.
			lock (elementTypes)
				if (elementTypes.ContainsKey(name))
					type = elementTypes[name];

			// type stays null when the key is absent, which sends control to the untyped fallback
			// below.
			if (type != null)
			{
				// Activator.CreateInstance(type) calls the type's public parameterless constructor
				// and throws MissingMethodException when there is none, so in this mode each
				// registered type needs such a constructor.
				if (TypeGeneration == TypeGeneration.Activator)
					return (XmppXElement)Activator.CreateInstance(type);

				// Any other TypeGeneration value goes through InstanceFactory. The cast holds
				// because only XmppXElement subclasses can be registered.
				return (XmppXElement)InstanceFactory.CreateInstance(type);
			}

			// Fallback for unregistered names: a null or empty ns picks the constructor without a
			// namespace, and otherwise the namespace is passed along with the local name.
			return string.IsNullOrEmpty(ns) ? new XmppXElement(localName) : new XmppXElement(ns, localName);
		}

		/// <summary>
		/// Runs once, after the field initializers and before the first use of any static member of
		/// Factory, so both dictionaries already exist here. RegisterElement is itself a static
		/// member, so even an application's first RegisterElement call triggers this list first,
		/// and the application's entry then replaces a built-in one with the same key. The calls
		/// run in order, so a later line with an existing key replaces the earlier type.
		/// </summary>
		static Factory()
		{
			// Each call passes the namespace first and the local name second, the same order
			// GetName uses. Swapping them would build a different key, and parsed elements would
			// fall back to plain XmppXElement.
			RegisterElement<LicenseElement>(StringTable.GetString(674358530), StringTable.GetString(674358860));
			RegisterElement<ModuleElement>(StringTable.GetString(674358530), StringTable.GetString(674358568));
			// The stream element, the stream features and the stream error registered further down
			// share one namespace string and differ only in local name.
			RegisterElement<Xmpp.Base.Stream>(StringTable.GetString(674361427), StringTable.GetString(674361460));
			RegisterElement<Xmpp.Stream.StreamFeatures>(StringTable.GetString(674361427), StringTable.GetString(674361447));
			RegisterElement<Xmpp.Stream.Features.Auth>(StringTable.GetString(674361360), StringTable.GetString(674361391));
			RegisterElement<Xmpp.Stream.Features.Register>(StringTable.GetString(674361380), StringTable.GetString(674362359));
			RegisterElement<Xmpp.Stream.Features.RosterVersioning>(StringTable.GetString(674362336), StringTable.GetString(674362246));
			RegisterElement<Xmpp.Stream.Features.Compression>(StringTable.GetString(674362300), StringTable.GetString(674362186));
			RegisterElement<Xmpp.Stream.Features.Bidi>(StringTable.GetString(674362232), StringTable.GetString(674362213));
			RegisterElement<Xmpp.Sasl.Mechanisms>(StringTable.GetString(674362130), StringTable.GetString(674362155));
			RegisterElement<Xmpp.Sasl.Mechanism>(StringTable.GetString(674362130), StringTable.GetString(674362074));
			// Sasl.Auth reuses the local-name string of Features.Auth registered above. The
			// different namespace keeps both entries apart.
			RegisterElement<Xmpp.Sasl.Auth>(StringTable.GetString(674362130), StringTable.GetString(674361391));
			RegisterElement<Xmpp.Sasl.Response>(StringTable.GetString(674362130), StringTable.GetString(674362058));
			RegisterElement<Xmpp.Sasl.Success>(StringTable.GetString(674362130), StringTable.GetString(674362107));
			RegisterElement<Xmpp.Sasl.Failure>(StringTable.GetString(674362130), StringTable.GetString(674362101));
			RegisterElement<Xmpp.Sasl.Challenge>(StringTable.GetString(674362130), StringTable.GetString(674362087));
			// Hostname is registered under two namespaces, so elements from either create the same
			// type. GetRegisteredName reports the name from this first call.
			RegisterElement<Xmpp.Sasl.Hostname>(StringTable.GetString(674362007), StringTable.GetString(674362036));
			RegisterElement<Xmpp.Sasl.Hostname>(StringTable.GetString(674362021), StringTable.GetString(674362036));
			// Client, component and server stanzas reuse the same local-name strings under
			// separate namespaces, so each namespace maps to its own Iq, Message, Presence and
			// Error type.
			RegisterElement<Xmpp.Client.Iq>(StringTable.GetString(674361978), StringTable.GetString(674361966));
			RegisterElement<Xmpp.Client.Message>(StringTable.GetString(674361978), StringTable.GetString(674361957));
			RegisterElement<Xmpp.Client.Presence>(StringTable.GetString(674361978), StringTable.GetString(674361879));
			RegisterElement<Xmpp.Client.Error>(StringTable.GetString(674361978), StringTable.GetString(674361856));
			RegisterElement<Xmpp.Component.Error>(StringTable.GetString(674361916), StringTable.GetString(674361856));
			RegisterElement<Xmpp.Component.Iq>(StringTable.GetString(674361916), StringTable.GetString(674361966));
			RegisterElement<Xmpp.Component.Message>(StringTable.GetString(674361916), StringTable.GetString(674361957));
			RegisterElement<Xmpp.Component.Presence>(StringTable.GetString(674361916), StringTable.GetString(674361879));
			RegisterElement<Xmpp.Component.Handshake>(StringTable.GetString(674361916), StringTable.GetString(674362846));
			RegisterElement<Xmpp.Server.Error>(StringTable.GetString(674362830), StringTable.GetString(674361856));
			RegisterElement<Xmpp.Server.Iq>(StringTable.GetString(674362830), StringTable.GetString(674361966));
			RegisterElement<Xmpp.Server.Message>(StringTable.GetString(674362830), StringTable.GetString(674361957));
			RegisterElement<Xmpp.Server.Presence>(StringTable.GetString(674362830), StringTable.GetString(674361879));
			RegisterElement<Xmpp.Tls.StartTls>(StringTable.GetString(674362866), StringTable.GetString(674362772));
			RegisterElement<Xmpp.Tls.Proceed>(StringTable.GetString(674362866), StringTable.GetString(674362757));
			RegisterElement<Xmpp.Bind.Bind>(StringTable.GetString(674362807), StringTable.GetString(674362696));
			RegisterElement<Xmpp.Session.Session>(StringTable.GetString(674362693), StringTable.GetString(674362643));
			RegisterElement<Xmpp.Roster.Roster>(StringTable.GetString(674362637), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Roster.RosterItem>(StringTable.GetString(674362637), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Stream.Error>(StringTable.GetString(674361427), StringTable.GetString(674361856));
			RegisterElement<Xmpp.Stream.Errors.SeeOtherHost>(StringTable.GetString(674362591), StringTable.GetString(674362613));
			// XData.Data uses the same local-name string as Muc.X, Muc.User.X, XDelay, XOob,
			// PhotoUpdate and others registered below. Each sits in its own namespace, so none
			// replaces another.
			RegisterElement<Xmpp.XData.Data>(StringTable.GetString(674362520), StringTable.GetString(674321732));
			RegisterElement<Xmpp.XData.Option>(StringTable.GetString(674362520), StringTable.GetString(674362508));
			RegisterElement<Xmpp.XData.Field>(StringTable.GetString(674362520), StringTable.GetString(674362559));
			RegisterElement<Xmpp.XData.Value>(StringTable.GetString(674362520), StringTable.GetString(674357241));
			RegisterElement<Xmpp.XData.Reported>(StringTable.GetString(674362520), StringTable.GetString(674362539));
			RegisterElement<Xmpp.XData.Item>(StringTable.GetString(674362520), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Oob.Oob>(StringTable.GetString(674362532), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Compression.Compresed>(StringTable.GetString(674362440), StringTable.GetString(674362470));
			RegisterElement<Xmpp.Compression.Compress>(StringTable.GetString(674362440), StringTable.GetString(674362389));
			RegisterElement<Xmpp.Compression.Failure>(StringTable.GetString(674362440), StringTable.GetString(674362101));
			RegisterElement<Xmpp.Compression.Compression>(StringTable.GetString(674362440), StringTable.GetString(674362186));
			RegisterElement<Xmpp.Compression.Method>(StringTable.GetString(674362440), StringTable.GetString(674362374));
			// Shares its local name with Compression.Method above but uses the namespace of the
			// Compression stream feature, which gives a separate key and type.
			RegisterElement<CompressionMethodElement>(StringTable.GetString(674362300), StringTable.GetString(674362374));
			RegisterElement<Xmpp.Bosh.Body>(StringTable.GetString(674362417), StringTable.GetString(674363343));
			// Disco.Items and Disco.Info share one local-name string with many other query types,
			// such as Roster, Register, Version and Last. Only the namespace tells them apart.
			RegisterElement<Xmpp.Disco.Items>(StringTable.GetString(674363332), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Disco.Item>(StringTable.GetString(674363332), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Disco.Info>(StringTable.GetString(674363287), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Disco.Identity>(StringTable.GetString(674363287), StringTable.GetString(674363299));
			RegisterElement<Xmpp.Disco.Feature>(StringTable.GetString(674363287), StringTable.GetString(674363228));
			// Muc.X and Muc.User.X share a local name and differ by namespace, so the parsed
			// element's namespace decides which class is built.
			RegisterElement<Xmpp.Muc.X>(StringTable.GetString(674363214), StringTable.GetString(674321732));
			RegisterElement<Xmpp.Muc.User.X>(StringTable.GetString(674363233), StringTable.GetString(674321732));
			RegisterElement<Xmpp.Muc.History>(StringTable.GetString(674363214), StringTable.GetString(674363199));
			RegisterElement<Xmpp.Muc.User.Status>(StringTable.GetString(674363233), StringTable.GetString(674363177));
			RegisterElement<Xmpp.Muc.User.Continue>(StringTable.GetString(674363233), StringTable.GetString(674363172));
			RegisterElement<Xmpp.Muc.User.Item>(StringTable.GetString(674363233), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Muc.Admin.Item>(StringTable.GetString(674363093), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Muc.Admin.AdminQuery>(StringTable.GetString(674363093), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Muc.Owner.OwnerQuery>(StringTable.GetString(674363106), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Muc.User.Actor>(StringTable.GetString(674363233), StringTable.GetString(674363071));
			RegisterElement<Xmpp.Muc.User.Decline>(StringTable.GetString(674363233), StringTable.GetString(674363051));
			RegisterElement<Xmpp.Muc.User.Invite>(StringTable.GetString(674363233), StringTable.GetString(674363045));
			RegisterElement<Xmpp.Muc.User.Destroy>(StringTable.GetString(674363233), StringTable.GetString(674362960));
			RegisterElement<Xmpp.Muc.Owner.Destroy>(StringTable.GetString(674363106), StringTable.GetString(674362960));
			RegisterElement<Xmpp.Muc.Conference>(StringTable.GetString(674362946), StringTable.GetString(674321732));
			RegisterElement<Xmpp.Register.Register>(StringTable.GetString(674362984), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Auth.Auth>(StringTable.GetString(674362903), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Nickname.Nick>(StringTable.GetString(674362938), StringTable.GetString(674363868));
			RegisterElement<Xmpp.Vcard.Vcard>(StringTable.GetString(674363849), StringTable.GetString(674363896));
			RegisterElement<Xmpp.Vcard.Telephone>(StringTable.GetString(674363849), StringTable.GetString(674330432));
			RegisterElement<Xmpp.Vcard.Email>(StringTable.GetString(674363849), StringTable.GetString(674363892));
			RegisterElement<Xmpp.Vcard.Address>(StringTable.GetString(674363849), StringTable.GetString(674363872));
			RegisterElement<Xmpp.Vcard.Photo>(StringTable.GetString(674363849), StringTable.GetString(674363806));
			RegisterElement<Xmpp.Vcard.Update.PhotoUpdate>(StringTable.GetString(674363786), StringTable.GetString(674321732));
			RegisterElement<Xmpp.Delay.XDelay>(StringTable.GetString(674363824), StringTable.GetString(674321732));
			RegisterElement<Xmpp.Delay.Delay>(StringTable.GetString(674363739), StringTable.GetString(674363726));
			RegisterElement<Xmpp.PubSub.Event.Collection>(StringTable.GetString(674363770), StringTable.GetString(674363668));
			RegisterElement<Xmpp.PubSub.Event.Associate>(StringTable.GetString(674363770), StringTable.GetString(674363707));
			RegisterElement<Xmpp.PubSub.Event.Disassociate>(StringTable.GetString(674363770), StringTable.GetString(674363691));
			RegisterElement<Xmpp.PubSub.Event.Event>(StringTable.GetString(674363770), StringTable.GetString(674363608));
			RegisterElement<Xmpp.PubSub.Event.Configuration>(StringTable.GetString(674363770), StringTable.GetString(674363604));
			RegisterElement<Xmpp.PubSub.Event.Delete>(StringTable.GetString(674363770), StringTable.GetString(674363640));
			RegisterElement<Xmpp.PubSub.Event.Item>(StringTable.GetString(674363770), StringTable.GetString(674362658));
			RegisterElement<Xmpp.PubSub.Event.Items>(StringTable.GetString(674363770), StringTable.GetString(674363627));
			RegisterElement<Xmpp.PubSub.Event.Purge>(StringTable.GetString(674363770), StringTable.GetString(674363623));
			RegisterElement<Xmpp.PubSub.Event.Retract>(StringTable.GetString(674363770), StringTable.GetString(674363539));
			RegisterElement<Xmpp.PubSub.Event.Subscription>(StringTable.GetString(674363770), StringTable.GetString(674363533));
			// The Owner types reuse several local-name strings of the event types above and of the
			// plain PubSub types below. Each group has its own namespace, so all of these keys
			// coexist.
			RegisterElement<Xmpp.PubSub.Owner.PubSub>(StringTable.GetString(674363570), StringTable.GetString(674363468));
			RegisterElement<Xmpp.PubSub.Owner.Configure>(StringTable.GetString(674363570), StringTable.GetString(674363519));
			RegisterElement<Xmpp.PubSub.Owner.Delete>(StringTable.GetString(674363570), StringTable.GetString(674363640));
			RegisterElement<Xmpp.PubSub.Owner.Purge>(StringTable.GetString(674363570), StringTable.GetString(674363623));
			RegisterElement<Xmpp.PubSub.Owner.Subscriptions>(StringTable.GetString(674363570), StringTable.GetString(674363503));
			RegisterElement<Xmpp.PubSub.Owner.Subscription>(StringTable.GetString(674363570), StringTable.GetString(674363533));
			RegisterElement<Xmpp.PubSub.Owner.Affiliations>(StringTable.GetString(674363570), StringTable.GetString(674363411));
			RegisterElement<Xmpp.PubSub.Owner.Affiliation>(StringTable.GetString(674363570), StringTable.GetString(674363392));
			RegisterElement<Xmpp.PubSub.PubSub>(StringTable.GetString(674363446), StringTable.GetString(674363468));
			RegisterElement<Xmpp.PubSub.Configure>(StringTable.GetString(674363446), StringTable.GetString(674363519));
			RegisterElement<Xmpp.PubSub.Create>(StringTable.GetString(674363446), StringTable.GetString(674364366));
			RegisterElement<Xmpp.PubSub.Subscribe>(StringTable.GetString(674363446), StringTable.GetString(674364409));
			RegisterElement<Xmpp.PubSub.Unsubscribe>(StringTable.GetString(674363446), StringTable.GetString(674364393));
			RegisterElement<Xmpp.PubSub.Publish>(StringTable.GetString(674363446), StringTable.GetString(674364319));
			RegisterElement<Xmpp.PubSub.Items>(StringTable.GetString(674363446), StringTable.GetString(674363627));
			RegisterElement<Xmpp.PubSub.Item>(StringTable.GetString(674363446), StringTable.GetString(674362658));
			RegisterElement<Xmpp.PubSub.Retract>(StringTable.GetString(674363446), StringTable.GetString(674363539));
			RegisterElement<Xmpp.PubSub.SubscribeOptions>(StringTable.GetString(674363446), StringTable.GetString(674364297));
			RegisterElement<Xmpp.PubSub.Subscription>(StringTable.GetString(674363446), StringTable.GetString(674363533));
			RegisterElement<Xmpp.PubSub.Subscriptions>(StringTable.GetString(674363446), StringTable.GetString(674363503));
			RegisterElement<Xmpp.PubSub.Affiliation>(StringTable.GetString(674363446), StringTable.GetString(674363392));
			RegisterElement<Xmpp.PubSub.Affiliations>(StringTable.GetString(674363446), StringTable.GetString(674363411));
			RegisterElement<Xmpp.Bytestreams.Activate>(StringTable.GetString(674364337), StringTable.GetString(674364236));
			RegisterElement<Xmpp.Bytestreams.StreamhostUsed>(StringTable.GetString(674364337), StringTable.GetString(674364285));
			RegisterElement<Xmpp.Bytestreams.Streamhost>(StringTable.GetString(674364337), StringTable.GetString(674364263));
			RegisterElement<Xmpp.Bytestreams.Bytestream>(StringTable.GetString(674364337), StringTable.GetString(674362678));
			RegisterElement<Xmpp.FeatureNegotiation.Feature>(StringTable.GetString(674364182), StringTable.GetString(674363228));
			RegisterElement<Xmpp.StreamInitiation.SI>(StringTable.GetString(674364193), StringTable.GetString(674364101));
			RegisterElement<Xmpp.StreamInitiation.Profile.FileTansfer.File>(StringTable.GetString(674364156), StringTable.GetString(674364090));
			RegisterElement<Xmpp.StreamInitiation.Profile.FileTansfer.Range>(StringTable.GetString(674364156), StringTable.GetString(674364087));
			RegisterElement<Xmpp.IBB.Open>(StringTable.GetString(674364067), StringTable.GetString(674363974));
			RegisterElement<Xmpp.IBB.Close>(StringTable.GetString(674364067), StringTable.GetString(674364019));
			RegisterElement<Xmpp.IBB.Data>(StringTable.GetString(674364067), StringTable.GetString(674364015));
			RegisterElement<Xmpp.Bookmarks.Conference>(StringTable.GetString(674364004), StringTable.GetString(674363916));
			RegisterElement<Xmpp.Bookmarks.Storage>(StringTable.GetString(674364004), StringTable.GetString(674363955));
			RegisterElement<Xmpp.Private.Private>(StringTable.GetString(674363949), StringTable.GetString(674362678));
			RegisterElement<Xmpp.AdHocCommands.Command>(StringTable.GetString(674364885), StringTable.GetString(674364899));
			RegisterElement<Xmpp.AdHocCommands.Actions>(StringTable.GetString(674364885), StringTable.GetString(674364829));
			RegisterElement<Xmpp.AdHocCommands.Note>(StringTable.GetString(674364885), StringTable.GetString(674364815));
			// Each local name here comes from the enum member name, lowered with the invariant
			// culture: Chatstate.Composing gives "Composing" and then "composing". Renaming an
			// enum member therefore changes the element name that gets registered.
			RegisterElement<Xmpp.Chatstates.Active>(StringTable.GetString(674364804), Xmpp.Chatstates.Chatstate.Active.ToString().ToLowerInvariant());
			RegisterElement<Xmpp.Chatstates.Composing>(StringTable.GetString(674364804), Xmpp.Chatstates.Chatstate.Composing.ToString().ToLowerInvariant());
			RegisterElement<Xmpp.Chatstates.Gone>(StringTable.GetString(674364804), Xmpp.Chatstates.Chatstate.Gone.ToString().ToLowerInvariant());
			RegisterElement<Xmpp.Chatstates.Inactive>(StringTable.GetString(674364804), Xmpp.Chatstates.Chatstate.Inactive.ToString().ToLowerInvariant());
			RegisterElement<Xmpp.Chatstates.Paused>(StringTable.GetString(674364804), Xmpp.Chatstates.Chatstate.Paused.ToString().ToLowerInvariant());
			RegisterElement<Xmpp.Jingle.Jingle>(StringTable.GetString(674364752), StringTable.GetString(674364792));
			RegisterElement<Xmpp.Jingle.Content>(StringTable.GetString(674364752), StringTable.GetString(674364779));
			RegisterElement<Xmpp.Jingle.Reason>(StringTable.GetString(674364752), StringTable.GetString(674364773));
			RegisterElement<Xmpp.Jingle.AlternativeSession>(StringTable.GetString(674364752), StringTable.GetString(674364688));
			// The three transports register one local-name string under three different
			// namespaces. The RawUdp and IceUdp candidates likewise share a local name, and their
			// namespaces match their transports.
			RegisterElement<Xmpp.Jingle.Transports.TransportIbb>(StringTable.GetString(674364734), StringTable.GetString(674364631));
			RegisterElement<Xmpp.Jingle.Transports.TransportRawUdp>(StringTable.GetString(674364615), StringTable.GetString(674364631));
			RegisterElement<Xmpp.Jingle.Transports.TransportIceUdp>(StringTable.GetString(674364572), StringTable.GetString(674364631));
			RegisterElement<Xmpp.Jingle.Candidates.CandidateIceUdp>(StringTable.GetString(674364572), StringTable.GetString(674364585));
			RegisterElement<Xmpp.Jingle.Candidates.CandidateRawUdp>(StringTable.GetString(674364615), StringTable.GetString(674364585));
			RegisterElement<Xmpp.Jingle.Apps.Rtp.Description>(StringTable.GetString(674364505), StringTable.GetString(674364536));
			RegisterElement<Xmpp.Jingle.Apps.Rtp.PayloadType>(StringTable.GetString(674364505), StringTable.GetString(674364526));
			// Html lives in one namespace, while Body and the other markup elements below live in
			// a second one. XHtmlIM.Body shares its local-name string with Bosh.Body, and the
			// namespaces keep them apart.
			RegisterElement<Xmpp.XHtmlIM.Html>(StringTable.GetString(674364435), StringTable.GetString(674364457));
			RegisterElement<Xmpp.XHtmlIM.Body>(StringTable.GetString(674364454), StringTable.GetString(674363343));
			RegisterElement<Xmpp.XHtmlIM.P>(StringTable.GetString(674364454), StringTable.GetString(674323555));
			RegisterElement<Xmpp.XHtmlIM.A>(StringTable.GetString(674364454), StringTable.GetString(674317827));
			RegisterElement<Xmpp.XHtmlIM.H1>(StringTable.GetString(674364454), StringTable.GetString(674365435));
			RegisterElement<Xmpp.XHtmlIM.H2>(StringTable.GetString(674364454), StringTable.GetString(674365426));
			RegisterElement<Xmpp.XHtmlIM.H3>(StringTable.GetString(674364454), StringTable.GetString(674365417));
			RegisterElement<Xmpp.XHtmlIM.H4>(StringTable.GetString(674364454), StringTable.GetString(674365408));
			RegisterElement<Xmpp.XHtmlIM.H5>(StringTable.GetString(674364454), StringTable.GetString(674365343));
			RegisterElement<Xmpp.XHtmlIM.H6>(StringTable.GetString(674364454), StringTable.GetString(674365334));
			RegisterElement<Xmpp.XHtmlIM.Img>(StringTable.GetString(674364454), StringTable.GetString(674365325));
			RegisterElement<Xmpp.XHtmlIM.Span>(StringTable.GetString(674364454), StringTable.GetString(674365371));
			RegisterElement<Xmpp.XHtmlIM.Strong>(StringTable.GetString(674364454), StringTable.GetString(674365360));
			RegisterElement<Xmpp.XHtmlIM.Abbr>(StringTable.GetString(674364454), StringTable.GetString(674365347));
			RegisterElement<Xmpp.XHtmlIM.Acronym>(StringTable.GetString(674364454), StringTable.GetString(674365272));
			RegisterElement<Xmpp.XHtmlIM.Address>(StringTable.GetString(674364454), StringTable.GetString(674365258));
			RegisterElement<Xmpp.XHtmlIM.Blockquote>(StringTable.GetString(674364454), StringTable.GetString(674365252));
			RegisterElement<Xmpp.XHtmlIM.Br>(StringTable.GetString(674364454), StringTable.GetString(674365291));
			RegisterElement<Xmpp.XHtmlIM.Cite>(StringTable.GetString(674364454), StringTable.GetString(674365282));
			RegisterElement<Xmpp.XHtmlIM.Code>(StringTable.GetString(674364454), StringTable.GetString(674365215));
			RegisterElement<Xmpp.XHtmlIM.Dfn>(StringTable.GetString(674364454), StringTable.GetString(674365204));
			RegisterElement<Xmpp.XHtmlIM.Div>(StringTable.GetString(674364454), StringTable.GetString(674365186));
			RegisterElement<Xmpp.XHtmlIM.Em>(StringTable.GetString(674364454), StringTable.GetString(674365240));
			RegisterElement<Xmpp.XHtmlIM.Pre>(StringTable.GetString(674364454), StringTable.GetString(674365239));
			RegisterElement<Xmpp.XHtmlIM.Q>(StringTable.GetString(674364454), StringTable.GetString(674331721));
			RegisterElement<Xmpp.XHtmlIM.Samp>(StringTable.GetString(674364454), StringTable.GetString(674365229));
			RegisterElement<Xmpp.XHtmlIM.Var>(StringTable.GetString(674364454), StringTable.GetString(674365146));
			RegisterElement<Xmpp.XHtmlIM.Head>(StringTable.GetString(674364454), StringTable.GetString(674365136));
			RegisterElement<Xmpp.XHtmlIM.Title>(StringTable.GetString(674364454), StringTable.GetString(674365133));
			RegisterElement<Xmpp.XHtmlIM.Dl>(StringTable.GetString(674364454), StringTable.GetString(674307413));
			RegisterElement<Xmpp.XHtmlIM.Dt>(StringTable.GetString(674364454), StringTable.GetString(674365177));
			RegisterElement<Xmpp.XHtmlIM.Dd>(StringTable.GetString(674364454), StringTable.GetString(674365168));
			RegisterElement<Xmpp.XHtmlIM.Ol>(StringTable.GetString(674364454), StringTable.GetString(674365167));
			RegisterElement<Xmpp.XHtmlIM.Ul>(StringTable.GetString(674364454), StringTable.GetString(674365158));
			RegisterElement<Xmpp.XHtmlIM.Li>(StringTable.GetString(674364454), StringTable.GetString(674365085));
			RegisterElement<Xmpp.Ping.Ping>(StringTable.GetString(674365076), StringTable.GetString(674365112));
			RegisterElement<Xmpp.Capabilities.Caps>(StringTable.GetString(674365109), StringTable.GetString(674324467));
			RegisterElement<Xmpp.Time.Time>(StringTable.GetString(674365007), StringTable.GetString(674365043));
			// The stream-management feature is registered in the same namespace as Enable, Enabled
			// and the other stream-management elements that follow.
			RegisterElement<Xmpp.Stream.Features.StreamManagement>(StringTable.GetString(674365032), StringTable.GetString(674355399));
			RegisterElement<Xmpp.StreamManagement.Enable>(StringTable.GetString(674365032), StringTable.GetString(674364956));
			RegisterElement<Xmpp.StreamManagement.Enabled>(StringTable.GetString(674365032), StringTable.GetString(674364943));
			RegisterElement<Xmpp.StreamManagement.Failed>(StringTable.GetString(674365032), StringTable.GetString(674364985));
			// Ack.Answer uses the same local-name string as XHtmlIM.A; the namespace keeps the two
			// keys apart.
			RegisterElement<Xmpp.StreamManagement.Ack.Answer>(StringTable.GetString(674365032), StringTable.GetString(674317827));
			RegisterElement<Xmpp.StreamManagement.Ack.Request>(StringTable.GetString(674365032), StringTable.GetString(674321858));
			RegisterElement<Xmpp.StreamManagement.Resume>(StringTable.GetString(674365032), StringTable.GetString(674364980));
			RegisterElement<Xmpp.StreamManagement.Resumed>(StringTable.GetString(674365032), StringTable.GetString(674364967));
			RegisterElement<Xmpp.ExtendedStanzaAddressing.Address>(StringTable.GetString(674333137), StringTable.GetString(674365258));
			RegisterElement<Xmpp.ExtendedStanzaAddressing.Addresses>(StringTable.GetString(674333137), StringTable.GetString(674333160));
			RegisterElement<Xmpp.Privacy.Item>(StringTable.GetString(674333080), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Privacy.List>(StringTable.GetString(674333080), StringTable.GetString(674333056));
			RegisterElement<Xmpp.Privacy.Active>(StringTable.GetString(674333080), StringTable.GetString(674333117));
			RegisterElement<Xmpp.Privacy.Default>(StringTable.GetString(674333080), StringTable.GetString(674333096));
			RegisterElement<Xmpp.Privacy.Privacy>(StringTable.GetString(674333080), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Search.Search>(StringTable.GetString(674333018), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Search.SearchItem>(StringTable.GetString(674333018), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Receipts.Received>(StringTable.GetString(674332995), StringTable.GetString(674333035));
			RegisterElement<Xmpp.Receipts.Request>(StringTable.GetString(674332995), StringTable.GetString(674333028));
			RegisterElement<Xmpp.Attention.Attention>(StringTable.GetString(674332950), StringTable.GetString(674332979));
			// NamedXmlElement, RpcValueElement and XData.Value use one local-name string in three
			// namespaces, so three separate entries exist.
			RegisterElement<NamedXmlElement>(StringTable.GetString(674356261), StringTable.GetString(674357241));
			RegisterElement<SecondaryValueElement>(StringTable.GetString(674356261), StringTable.GetString(674357197));
			RegisterElement<Xmpp.GeoLoc.GeoLoc>(StringTable.GetString(674332963), StringTable.GetString(674332923));
			RegisterElement<Xmpp.ResultSetManagement.Set>(StringTable.GetString(674332918), StringTable.GetString(674332809));
			RegisterElement<Xmpp.ResultSetManagement.First>(StringTable.GetString(674332918), StringTable.GetString(674332807));
			RegisterElement<Xmpp.WindowsLiveMessenger.GetJid>(StringTable.GetString(674332851), StringTable.GetString(674332748));
			RegisterElement<Xmpp.Version.Version>(StringTable.GetString(674332799), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Last.Last>(StringTable.GetString(674332775), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Oob.XOob>(StringTable.GetString(674332682), StringTable.GetString(674321732));
			RegisterElement<Xmpp.Google.Push.Subscribe>(StringTable.GetString(674332735), StringTable.GetString(674364409));
			RegisterElement<Xmpp.Google.Push.Recipient>(StringTable.GetString(674332735), StringTable.GetString(674332717));
			RegisterElement<Xmpp.Google.Push.Data>(StringTable.GetString(674332735), StringTable.GetString(674364015));
			RegisterElement<Xmpp.Google.Push.Item>(StringTable.GetString(674332735), StringTable.GetString(674362658));
			RegisterElement<Xmpp.RosterItemExchange.Exchange>(StringTable.GetString(674333661), StringTable.GetString(674321732));
			RegisterElement<Xmpp.RosterItemExchange.RosterExchangeItem>(StringTable.GetString(674333661), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Blocking.Block>(StringTable.GetString(674333684), StringTable.GetString(674333596));
			RegisterElement<Xmpp.Blocking.Unblock>(StringTable.GetString(674333684), StringTable.GetString(674333576));
			RegisterElement<Xmpp.Blocking.Blocklist>(StringTable.GetString(674333684), StringTable.GetString(674333626));
			RegisterElement<Xmpp.Blocking.Item>(StringTable.GetString(674333684), StringTable.GetString(674362658));
			RegisterElement<Xmpp.Mood.Mood>(StringTable.GetString(674333610), StringTable.GetString(674333516));
			RegisterElement<Xmpp.Tune.Tune>(StringTable.GetString(674333561), StringTable.GetString(674333459));
			// Rpc and each Rpc*Element type below share one namespace and differ only by local
			// name. The data element reuses the local-name string of IBB.Data and Google.Push.Data
			// under its own namespace.
			RegisterElement<Xmpp.Rpc.Rpc>(StringTable.GetString(674333448), StringTable.GetString(674362678));
			RegisterElement<Xmpp.Rpc.MethodCall>(StringTable.GetString(674333448), StringTable.GetString(674333500));
			RegisterElement<Xmpp.Rpc.MethodResponse>(StringTable.GetString(674333448), StringTable.GetString(674333475));
			RegisterElement<RpcStructElement>(StringTable.GetString(674333448), StringTable.GetString(674333398));
			RegisterElement<RpcArrayElement>(StringTable.GetString(674333448), StringTable.GetString(674333377));
			RegisterElement<RpcValueElement>(StringTable.GetString(674333448), StringTable.GetString(674357241));
			RegisterElement<RpcNameElement>(StringTable.GetString(674333448), StringTable.GetString(674333437));
			RegisterElement<RpcFaultElement>(StringTable.GetString(674333448), StringTable.GetString(674333417));
			RegisterElement<RpcParamElement>(StringTable.GetString(674333448), StringTable.GetString(674333412));
			RegisterElement<RpcMemberElement>(StringTable.GetString(674333448), StringTable.GetString(674333329));
			RegisterElement<RpcDataElement>(StringTable.GetString(674333448), StringTable.GetString(674364015));
			RegisterElement<RpcBase64Element>(StringTable.GetString(674333448), StringTable.GetString(674333324));
			// These types span three namespaces. Catalog and Item share one; DisplayMarking,
			// EquivalentLabel, Label and SecurityLabel share a second; EssSecurityLabel uses a
			// third.
			RegisterElement<Xmpp.SecurityLabels.Catalog>(StringTable.GetString(674333368), StringTable.GetString(674333277));
			RegisterElement<Xmpp.SecurityLabels.DisplayMarking>(StringTable.GetString(674333263), StringTable.GetString(674333300));
			RegisterElement<Xmpp.SecurityLabels.EquivalentLabel>(StringTable.GetString(674333263), StringTable.GetString(674333215));
			RegisterElement<Xmpp.SecurityLabels.EssSecurityLabel>(StringTable.GetString(674333185), StringTable.GetString(674333218));
			RegisterElement<Xmpp.SecurityLabels.Item>(StringTable.GetString(674333368), StringTable.GetString(674362658));
			RegisterElement<Xmpp.SecurityLabels.Label>(StringTable.GetString(674333263), StringTable.GetString(674334155));
			RegisterElement<Xmpp.SecurityLabels.SecurityLabel>(StringTable.GetString(674333263), StringTable.GetString(674334151));
			RegisterElement<Xmpp.AdvancedMessageProcessing.Amp>(StringTable.GetString(674334187), StringTable.GetString(674334094));
			RegisterElement<Xmpp.AdvancedMessageProcessing.Rule>(StringTable.GetString(674334187), StringTable.GetString(674334084));
			RegisterElement<Xmpp.AdvancedMessageProcessing.InvalidRules>(StringTable.GetString(674334187), StringTable.GetString(674334129));
			RegisterElement<Xmpp.AdvancedMessageProcessing.UnsupportedActions>(StringTable.GetString(674334187), StringTable.GetString(674334117));
			RegisterElement<Xmpp.AdvancedMessageProcessing.UnsupportedConditions>(StringTable.GetString(674334187), StringTable.GetString(674334019));
			RegisterElement<Xmpp.Dialback.Verify>(StringTable.GetString(674334062), StringTable.GetString(674333961));
			RegisterElement<Xmpp.MessageArchiving.List>(StringTable.GetString(674333956), StringTable.GetString(674333056));
			RegisterElement<Xmpp.MessageArchiving.To>(StringTable.GetString(674333956), StringTable.GetString(674333997));
			RegisterElement<Xmpp.MessageArchiving.From>(StringTable.GetString(674333956), StringTable.GetString(674333988));
			RegisterElement<Xmpp.MessageArchiving.Chat>(StringTable.GetString(674333956), StringTable.GetString(674333905));
			// Chat is also registered under a second local name, so both names create Chat, while
			// GetRegisteredName keeps the name from the call above.
			RegisterElement<Xmpp.MessageArchiving.Chat>(StringTable.GetString(674333956), StringTable.GetString(674333902));
			RegisterElement<Xmpp.MessageArchiving.Previous>(StringTable.GetString(674333956), StringTable.GetString(674333947));
			RegisterElement<Xmpp.MessageArchiving.Next>(StringTable.GetString(674333956), StringTable.GetString(674333947));
			RegisterElement<Xmpp.MessageArchiving.Save>(StringTable.GetString(674333956), StringTable.GetString(674333940));
			RegisterElement<Xmpp.MessageArchiving.Retrieve>(StringTable.GetString(674333956), StringTable.GetString(674333921));
			RegisterElement<Xmpp.MessageArchiving.Removed>(StringTable.GetString(674333956), StringTable.GetString(674333842));
			RegisterElement<Xmpp.MessageArchiving.Remove>(StringTable.GetString(674333956), StringTable.GetString(674333836));
			RegisterElement<Xmpp.MessageArchiving.Changed>(StringTable.GetString(674333956), StringTable.GetString(674333887));
			RegisterElement<Xmpp.MessageArchiving.Modified>(StringTable.GetString(674333956), StringTable.GetString(674333865));
			RegisterElement<Xmpp.MessageArchiving.Save>(StringTable.GetString(674333956), StringTable.GetString(674333940));
			RegisterElement<Xmpp.MessageArchiving.Default>(StringTable.GetString(674333956), StringTable.GetString(674333096));
			RegisterElement<Xmpp.MessageArchiving.Preferences>(StringTable.GetString(674333956), StringTable.GetString(674333786));
			RegisterElement<Xmpp.MessageArchiving.Auto>(StringTable.GetString(674333956), StringTable.GetString(674333783));
			RegisterElement<Xmpp.MessageArchiving.Method>(StringTable.GetString(674333956), StringTable.GetString(674362374));
			RegisterElement<Xmpp.MessageArchiving.Item>(StringTable.GetString(674333956), StringTable.GetString(674362658));
			RegisterElement<Xmpp.MessageArchiving.ItemRemove>(StringTable.GetString(674333956), StringTable.GetString(674333772));
			// Last registration. Session here shares its local-name string with
			// Xmpp.Session.Session but not its namespace, so neither replaces the other.
			RegisterElement<Xmpp.MessageArchiving.Session>(StringTable.GetString(674333956), StringTable.GetString(674362643));
		}
	}
}
