namespace Matrix
{
    /// <summary>
    /// Extends the base event args class by allowing the passing
    /// of a object along the event.
    /// </summary>
    public class EventArgs : System.EventArgs
    {
        /// <summary>
        /// Creates a new instance of the EventArgs class without a state object.
        /// </summary>
        public EventArgs()
        {
        }

        /// <summary>
        /// Creates a new instance of the EventArgs class.
        /// </summary>
        /// <param name="state">The object to be passed with the event.</param>
        public EventArgs(object state)
        {
            // The state is handed to event handlers unchanged. IqFilter uses it to return the
            // caller's object with the reply.
            State = state;
        }

        /// <summary>
        /// Gets or sets the object to be passed with the event.
        /// </summary>
        public object State { get; set; }
    }
}
