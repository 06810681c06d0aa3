namespace Matrix.Xmpp.XData
{
	/// <summary>
	/// Represents a Value within a &lt;field&gt; element.
	/// XEP-0004: Data Forms
	/// </summary>
	public partial class Value : Matrix.Xml.XmppXElement
	{
        public Value() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Value"/> class.
        /// </summary>
        /// <param name="val">The value as string.</param>
        public Value(string val) : this()
		{
			// The string is stored exactly as given, with no conversion.
			Value = val;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Value"/> class.
        /// </summary>
        /// <param name="val">The value as boolean.</param>
        public Value(bool val) : this()
        {
            // true and false each map to their own fixed resolved string, so boolean fields carry
            // a single consistent encoding.
            Value = (val? StringLookup.ResolveString(674318785) : StringLookup.ResolveString(674316808));
        }		
	}
}
