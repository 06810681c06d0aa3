// The stand-in XMPP server for the library's tests and example: the base of the parts that a
// feature adds to it (roster, rooms, pubsub, ...). Every non-abstract subclass in this assembly is
// created once per server, with the server as its one constructor argument.
using System.Collections.Generic;
using Matrix.Xml;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Stream;

namespace Matrix.Stubs
{
    internal abstract class ServerModule
    {
        protected readonly XmppServer Server;

        protected ServerModule(XmppServer server)
        {
            Server = server;
        }

        /// <summary>Adds what the module offers to the features of a new stream.</summary>
        public virtual void AddFeatures(ClientSession session, StreamFeatures features)
        {
        }

        /// <summary>
        /// Sees every element a session sends, at any stage of its stream, before the server's own
        /// handling; true when the module has handled it.
        /// </summary>
        public virtual bool OnElement(ClientSession session, XmppXElement element)
        {
            return false;
        }

        /// <summary>False keeps a routed stanza from reaching the target session.</summary>
        public virtual bool AllowDelivery(ClientSession target, Stanza stanza)
        {
            return true;
        }

        /// <summary>Called when a session has ended.</summary>
        public virtual void OnSessionEnded(ClientSession session)
        {
        }

        /// <summary>Adds the module's identities and features to the disco#info of jid.</summary>
        public virtual void AddDiscoInfo(Jid jid, Matrix.Xmpp.Disco.Info info)
        {
        }

        /// <summary>Adds the module's items to the disco#items of jid.</summary>
        public virtual void AddDiscoItems(Jid jid, Matrix.Xmpp.Disco.Items items)
        {
        }
    }
}
