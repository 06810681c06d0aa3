/*
 * Maps a presence stanza's type attribute and its show, status, priority and caps children to
 * typed properties. A missing type attribute reads as Available, and a missing show tag reads as
 * None. Setting either of these defaults removes the attribute or tag rather than writing it, so
 * the XML carries only non-default values.
 */
namespace Matrix.Xmpp.Base
{
    public abstract class Presence : Stanza
    {
        /// <summary>
        /// A presence without a type attribute is Available.
        /// </summary>
        public PresenceType Type
        {
            get
            {
                string type = GetAttribute("type");
                return type == null ? PresenceType.Available : EnumParser.ParseByName<PresenceType>(type);
            }
            set
            {
                // Available is stored as the absence of the attribute, so the getter reads it back
                // as Available.
                if (value == PresenceType.Available)
                    RemoveAttribute("type");
                else
                    SetAttribute("type", EnumNameConverter.GetDisplayName(value));
            }
        }

        /// <summary>
        /// None when the presence has no show tag.
        /// </summary>
        public Show Show
        {
            get { return HasTag("show") ? EnumParser.ParseByName<Show>(GetTag("show")) : Show.None; }
            set
            {
                // None removes the tag, so the getter's HasTag check returns None again.
                if (value == Show.None)
                    RemoveTag("show");
                else
                    SetTag("show", EnumNameConverter.GetDisplayName(value));
            }
        }

        public string Status
        {
            get { return GetTag("status"); }
            set { SetTag("status", value); }
        }

        public int Priority
        {
            get { return GetTagInt("priority"); }
            set { SetTag("priority", value); }
        }

        /// <summary>
        /// The entity capabilities (XEP-0115) the sender advertises, or null.
        /// </summary>
        public Capabilities.Caps Caps
        {
            get { return Element<Capabilities.Caps>(); }
            set { Replace<Capabilities.Caps>(value); }
        }
    }
}
