namespace Matrix.Xmpp.XData
{
	/// <summary>
	/// 	from XEP-0004: Data Forms
	/// 
	///	The "option" element encapsulates an optional item to be selected during 
	/// interaction with a listed set of predetermined options. This element MUST be sent only 
	/// in conjunction with a "list-multi" or "list-single" field type.
	/// </summary>
	/// <remarks>
    /// <para>The option container is defined as follows:</para>
    /// <code>
    /// &lt;field var='fieldname' type='list-multi' label='A Multiple-Choice List'&gt;
    ///   &lt;desc&gt;Select from the following&lt;/desc&gt;
    ///   &lt;option label='A'&gt;
    ///     &lt;value&gt;A&lt;/value&gt;
    ///   &lt;/option&gt;
    ///   &lt;option label='B'&gt;
    ///     &lt;value&gt;B&lt;/value&gt;
    ///   &lt;/option&gt;
    ///   &lt;option label='C'&gt;
    ///     &lt;value&gt;C&lt;/value&gt;
    ///   &lt;/option&gt;
    ///   &lt;option label='D'&gt;
    ///     &lt;value&gt;D&lt;/value&gt;
    ///   &lt;/option&gt;
    /// &lt;/field&gt;
    /// </code>
	/// </remarks>
	public partial class Option : Matrix.Xml.XmppXElement
	{
		public Option() { }

		/// <summary>
		/// this() runs before Value is set, so the tag is written onto the fully constructed
		/// element.
		/// </summary>
		public Option(string val) : this()
		{
			Value = val;
		}
		
		/// <summary>
		/// Chains through Option(string), so Value is set before Label.
		/// </summary>
		public Option(string label, string val) : this(val)
		{
			this.Label = label;
		}
		
		/// <summary>
		/// The label attribute communicates the human-readable name of the option, which may be used by the form-submitting entity.
		/// </summary>
		public string Label
		{
			// Label is an attribute, while Value is a child tag. Keep the two access paths
			// distinct.
			get { return GetAttribute(StringLookup.ResolveString(674334155)); }
			set { SetAttribute(StringLookup.ResolveString(674334155), value); }
		}
						
		/// <summary>
		/// The actual value of the option.
		/// </summary>
		public string Value
		{
			get { return GetTag(StringLookup.ResolveString(674357241)); }
			// Nothing here checks that the parent field is of a list type. The rule in the summary
			// is left to callers.
			set { SetTag(StringLookup.ResolveString(674357241), value); }
		}		
	}
}
