using System;
using Matrix.Xmpp.Nickname;

namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// Represents an presence element in an XMPP connection.
    /// </summary>
    public class Presence : Xmpp.Base.Presence
    {
        /// <summary>
        /// Initializes a new instance of the Presence class.
        /// </summary>
        public Presence() { }

        /// <summary>
        /// Initializes a new instance of the Presence class with show.
        /// </summary>
        /// <param name="show">Show value. Possible values include: Away, Chat, Dnd, Xa, None.</param>
        public Presence(Show show) : this()
        {
            // Delegates to the parameterless constructor first, so any defaults it sets apply
            // before Show is assigned.
            this.Show = show;
        }

        /// <summary>
        /// Initializes a new instance of the Presence class with type.
        /// </summary>
        /// <param name="type">Presence type.</param>
        public Presence(PresenceType type) : this()
        {
            this.Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the Presence class from show and status.
        /// </summary>
        /// <param name="show">Show value. Possible values include: Away, Chat, Dnd, Xa, None.</param>
        /// <param name="status">Status message. User status message such as Available, Gone to Lunch.</param>
        public Presence(Show show, string status) : this(show)
        {
            // Chained through the show constructor, so Show is already set when Status is written.
            this.Status = status;
        }

        /// <summary>
        /// Initializes a new instance of the Presence class from show and status.
        /// </summary>
        /// <param name="show">Show value. Possible values include: Away, Chat, Dnd, Xa, None.</param>
        /// <param name="status">Status message. User status message such as 'Available', 'Away from keyboard'.</param>
        /// <param name="priority">Priority of the resource. Valid values are -128 through 127.</param>
        public Presence(Show show, string status, int priority) : this(show, status)
        {
            // The value is stored as given; this constructor does no range check against -128
            // through 127.
            this.Priority = priority;
        }

        /// <summary>
        /// The error element for this presence element.
        /// </summary>
        public Error Error
        {
            // Returns the first child Error element; when the presence carries no error this is
            // whatever Element returns for a missing child.
            get { return Element<Error>(); }
            // Replace swaps out any existing Error child, so a presence never ends up holding two
            // error elements.
            set { Replace<Error>(value); }
        }

        /// <summary>
        /// Gets or sets the Nick element for this presence element.
        /// </summary>
        public Nick Nick
        {
            get { return Element<Nick>(); }
            // Same replace rule as Error: at most one Nick child is kept.
            set { Replace<Nick>(value); }
        }
    }

    /// <summary>
    /// Carries one presence to event handlers; the PresenceManager builds a new instance for every
    /// event it raises.
    /// </summary>
    public class PresenceEventArgs : EventArgs
    {
        private Presence presence;

        public PresenceEventArgs(Presence pres)
        {
            this.Presence = pres;
        }

        public Presence Presence
        {
            get { return presence; }
            set { presence = value; }
        }
    }
}
