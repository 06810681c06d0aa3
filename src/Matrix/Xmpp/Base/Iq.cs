/*
 * An IQ stanza that maps its type attribute to IqType and treats its first child element as the
 * payload, which Query reads and replaces.
 */
using System.Linq;
using Matrix.Xml;

namespace Matrix.Xmpp.Base
{
    public abstract class Iq : Stanza
    {
        public IqType Type
        {
            // A missing type attribute is passed to the parser as an empty string, not null.
            get { return EnumParser.ParseByName<IqType>(GetAttribute("type") ?? string.Empty); }
            set { SetAttribute("type", EnumNameConverter.GetDisplayName(value)); }
        }

        /// <summary>
        /// The payload: the first child element. Setting it replaces the old payload.
        /// </summary>
        public XmppXElement Query
        {
            get { return FirstXmppXElement; }
            set
            {
                // Because the old payload is removed first, setting null leaves the stanza with
                // its first child gone.
                if (FirstXmppXElement != null)
                    FirstXmppXElement.Remove();
                if (value != null)
                    AddFirst(value);
            }
        }
    }
}
