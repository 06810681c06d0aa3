using System.Collections.Generic;

namespace Matrix.Xmpp.XData
{
	/// <summary>
	/// Represents a Data form element. 
	/// XEP-0004: Data Forms.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Data forms <b>type</b> attribute must be one of the following: 
	/// form, submit, cancel, result
	/// </para>
	/// </remarks>
	/// <example>
	/// <code>
	/// &lt;x xmlns='jabber:x:data' type='form'&gt;
	///   &lt;title&gt;Bot Configuration&lt;/title&gt;
	///   &lt;instructions&gt;
	///     Fill out this form to configure your new bot!
	///   &lt;/instructions&gt;
	///   &lt;field type='hidden' var='FORM_TYPE'&gt;
	///     &lt;value&gt;jabber:bot&lt;/value&gt;
	///   &lt;/field&gt;
	///   &lt;field type='fixed'&gt;
	///     &lt;value&gt;Section 1: Bot Info&lt;/value&gt;
	///   &lt;/field&gt;
	///   &lt;field
	///       label='The name of your bot'
	///       type='text-single'
	///       var='botname'/&gt;
	///   &lt;field
	///       label='Helpful description of your bot'
	///       type='text-multi'
	///       var='description'&gt;
	///     &lt;value&gt;My cool bot&lt;/value&gt;
	///   &lt;/field&gt;
	///   &lt;field
	///       label='Public bot?'
	///       type='boolean'
	///       var='public'&gt;
	///     &lt;value&gt;1&lt;/value&gt;
	///   &lt;/field&gt;
	///   &lt;field
	///       label='Maximum number of human users bot will talk to?'
	///       type='list-single'
	///       var='maxhumans'&gt;
	///     &lt;value&gt;10&lt;/value&gt;
	///     &lt;option label='1'&gt;&lt;value&gt;1&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='5'&gt;&lt;value&gt;5&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='10'&gt;&lt;value&gt;10&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='20'&gt;&lt;value&gt;20&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='30'&gt;&lt;value&gt;30&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='50'&gt;&lt;value&gt;50&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='100'&gt;&lt;value&gt;100&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='None'&gt;&lt;value&gt;none&lt;/value&gt;&lt;/option&gt;
	///   &lt;/field&gt;
	///   &lt;field
	///       label='People allowed to use the bot'
	///       type='jid-multi'
	///       var='people'&gt;
	///   &lt;/field&gt;
	///   &lt;field type='fixed'&gt;
	///     &lt;value&gt;Section 2: Web Info&lt;/value&gt;
	///   &lt;/field&gt;
	///   &lt;field
	///       label='Your bot\'s icon'
	///       type='list-single'
	///       var='icon'&gt;
	///     &lt;option label='Floppy'&gt;&lt;value&gt;floppy&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='Box new'&gt;&lt;value&gt;boxnew&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='Rainbow'&gt;&lt;value&gt;rainbow&lt;/value&gt;&lt;/option&gt;
	///     &lt;option label='Earth'&gt;&lt;value&gt;earth&lt;/value&gt;&lt;/option&gt;
	///   &lt;/field&gt;
	///   &lt;field var='url' label='URL for additional information'/&gt;
	///   &lt;field type='fixed'&gt;
	///     &lt;value&gt;
	///       Section 3: Additional Info&lt;/value&gt;
	///   &lt;/field&gt;
	///   &lt;field
	///       label='A Jabber ID to contact if there are problems with the bot'
	///       type='jid-single'
	///       var='support'/&gt;
	///   &lt;field
	///       label='Username of your bot\'s maintainer'
	///       type='text-single'
	///       var='maintainer'/&gt;
	/// &lt;/x&gt;	
	/// </code>
	/// <code>
	///     &lt;x xmlns='jabber:x:data' type='result'&gt;
	///      &lt;title&gt;Jabber Search Results&lt;/title&gt;
	///      &lt;instructions&gt;
	///        The following users match your search criteria
	///      &lt;/instructions&gt;
	///      &lt;reported&gt;
	///        &lt;field label='JID' var='jid' type='jid-single'/&gt;
	///        &lt;field label='Given Name' var='given' type='text-single'/&gt;
	///        &lt;field label='Family Name' var='family' type='text-single'/&gt;
	///        &lt;field label='Email Address' var='email' type='text-single'/&gt;
	///        &lt;field label='Organization' var='orgname' type='text-single'/&gt;
	///        &lt;field label='Organizational Unit' var='orgunit' type='text-single'/&gt;
	///      &lt;/reported&gt;
	///     &lt;/x&gt;
	/// </code>
	/// </example>
	public partial class Data : FieldContainer
	{
		public Data() { }

		// GENERIC FORM
		// http://www.xmpp.org/extensions/xep-0004.html

        public Data(FormType type) : this()
        {
            // this() runs first, so Type is written onto an element the parameterless constructor
            // has already set up.
            this.Type = type;
        }

        /// <summary>
        /// The human-readable title or name of the form. This element SHOULD NOT possess any attributes. 
        /// The form SHOULD NOT include a title child if it is of type "cancel" or "result". 
        /// For forms of type "form" or "submit", the form-generating entity SHOULD perform a localization lookup and include the title. 
        /// For forms of type "form", the receiving entity SHOULD display the title alongside the form if a localization lookup succeeds.
        /// </summary>
        public string Title
		{
			// Title is the text of a child tag. The form-type rules in the summary are not
			// enforced here.
			get { return GetTag(StringLookup.ResolveString(674365133)); }
			set { SetTag(StringLookup.ResolveString(674365133), value); }
		}
		
		/// <summary>
		/// Represents a &lt;instructions/&gt; element.
		/// 
		/// Description:
		/// 
		/// Contains descriptive text to be considered alongside a form. This element SHOULD NOT possess any attributes. The form-generating entity MAY perform a localization lookup and insert localized text in this element.
		/// The form-generating entity SHOULD return instructions that serve as helper text to the intended form-submitting entity when the form is submitted.
		/// The form-submitting entity MAY display instructions alongside the form.
		/// The form MAY contain multiple instructions elements, which SHOULD be displayed by the form-submitting entity more or less in order. 
		/// If all form depictions are capable of displaying multiple instructions elements, then the form-generating entity MAY also pass 
		/// multiple instructions elements in a "result" form (see §3.3 Form Processing); alternatively, the form-generating entity MAY restrict 
		/// itself to passing just one instructions element so as to ensure that all form depictions will be capable of displaying the instructions element. 
		/// In addition to using multiple instructions elements to send a list of instructions one line at a time, the form-submitting entity MAY also 
		/// use newline characters ("\n") within instructions element CDATA in order to denote line breaks. Note: While newline characters have the 
		/// advantage of being less verbose than instructions elements, using multiple instructions elements allows more flexibility for localization.
		/// </summary>
		public string Instructions
		{
			// This property reads and writes a single tag, although the form may carry several
			// instructions elements.
			get { return GetTag(StringLookup.ResolveString(674338099)); }
			set { SetTag(StringLookup.ResolveString(674338099), value); }
		}
		
		public FormType Type
		{
			// Reads the attribute back as a FormType through the generic enum parser.
			get { return GetAttributeEnum<FormType>(StringLookup.ResolveString(674336255)); }
			// The enum member name is lowercased before it is written, so a member named Submit
			// becomes "submit". Member names must therefore match the wire values apart from case.
			set { SetAttribute(StringLookup.ResolveString(674336255), value.ToString().ToLower()); }
		}
				
		#region << Reported >>
		public Reported Reported
        {
        	get
        	{
                // Returns the Reported child found by Element<Reported>(). Callers should not
                // assume one is present.
                return Element<Reported>();
			}
			set
			{
                // Goes through Replace<Reported> rather than Add, unlike AddItem, which appends.
                Replace<Reported>(value);
			}
		}
		#endregion			
		
		#region << Item >>
		/// <summary>
		/// Creates an empty Item, appends it after the existing children and returns it so the
		/// caller can fill it in.
		/// </summary>
		public Item AddItem()
		{
			Item item = new Item();
			Add(item);
			return item;
		}
		
		/// <summary>
		/// Appends the given instance and returns that same instance, which allows chaining. No
		/// check is made for duplicates.
		/// </summary>
		public Item AddItem(Item item)
		{
			Add(item);
			return item;
		}

        public IEnumerable<Item> GetItems()
        {
            // Yields Item children in document order, which is the order in which they were added.
            return Elements<Item>();
        }
		#endregion
	}
}
