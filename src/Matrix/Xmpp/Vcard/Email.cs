/*
 * Models one email entry of a vCard as an XML element, where the address is the text of a child
 * tag and each type flag (home, work, internet, X.400, preferred) is read as whether its own child
 * tag exists. The constructors chain, so giving an address always also sets the internet flag, and
 * the preferred flag is added on top of that when asked for.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Vcard
{
    public partial class Email : XmppXElement
    {    
        public Email() { }

        public Email(string address)
            :   this()
        {
            Address		= address;
            IsInternet	= true;    
        }

        public Email(string address, bool preferred)
            :   this(address)
        {
            // Passing false adds nothing, so the element then holds only the address and internet
            // tags.
            if (preferred)
                IsPreferred = true;
        }

        #region << Properties >>
        public string Address 
        {
            get { return GetTag(StringLookup.ResolveString(674339497)); }
            set { SetTag(StringLookup.ResolveString(674339497), value); }
        }

        public bool IsHome
        {
            get { return HasTag(StringLookup.ResolveString(674339589)); }
            set { SetOrRemoveTag(StringLookup.ResolveString(674339589), value); }
        }

        public bool IsWork
        {
            get { return HasTag(StringLookup.ResolveString(674339634)); }
            set { SetOrRemoveTag(StringLookup.ResolveString(674339634), value); }
        }

        public bool IsInternet
        {
            get { return HasTag(StringLookup.ResolveString(674339492)); }
            set { SetOrRemoveTag(StringLookup.ResolveString(674339492), value); }
        }

        public bool IsX400
        {
            get { return HasTag(StringLookup.ResolveString(674339413)); }
            set { SetOrRemoveTag(StringLookup.ResolveString(674339413), value); }
        }

        public bool IsPreferred
        {
            get { return HasTag(StringLookup.ResolveString(674339541)); }
            set { SetOrRemoveTag(StringLookup.ResolveString(674339541), value); }
        }
        #endregion
    }   
}
