namespace Matrix.Xmpp.Base
{
	/// <summary>
	/// The <see cref="Stream"/> class represent the very root stanza representing a Xmpp stream. 
	/// The <see cref="Stream"/> stanza is sent on the client and is answered by a response 
    /// <see cref="Stream"/> stanza that initialize the regular stream.
	/// </summary>
	public class Stream : XmppXElementWithAddressAndId
    {
        /// <summary>
        /// Gets or sets the stream version.
        /// </summary>
        /// <value>The stream version.</value>
        public string Version 
        {
            // The raw "version" attribute string, for example "1.0". It is neither parsed nor
            // validated.
            get { return this.GetAttribute("version"); }
            set { this.SetAttribute("version", value); }
        }
    }
}
