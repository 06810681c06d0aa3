using System;
using Matrix.Xml;


namespace Matrix.Xmpp.Disco
{
    /// <summary>
    /// Identity of a disco Info element.
    /// </summary>
    public partial class Identity : XmppXElement, IEquatable<Identity>
    {
        public Identity() { }

        /// <summary>
        /// The argument order is type, name, category, unlike the attribute order used in Key.
        /// </summary>
        public Identity(string type, string name, string category): this()
        {
            Type = type;
            Name = name;
            Category = category;
        }


        /// <summary>
        /// Name is left unset, so Key renders it as empty.
        /// </summary>
        public Identity(string type, string category): this()
        {
            Type = type;
            Category = category;
        }


        /// <summary>
        /// Value specifying the type of service discovery identity for this item.
        /// </summary>
        public string Type
        {
            get { return GetAttribute(Uri.TYPE); }
            set { SetAttribute(Uri.TYPE, value); }
        }


        public new string Name
        {
            get { return GetAttribute(Uri.NAME); }
            set { SetAttribute(Uri.NAME, value); }
        }


        public string Category
        {
            get { return GetAttribute(Uri.CATEGORY); }
            set { SetAttribute(Uri.CATEGORY, value); }
        }


        #region << IEquatable<Identity> Members >>
        /// <summary>
        /// Built as category/type/lang/name; a missing attribute yields an empty segment, e.g.
        /// "client/pc//Home" without a language.
        /// </summary>
        public string Key 
        {
            get 
            {
                return string.Format("{0}/{1}/{2}/{3}", Category, Type, XmlLanguage, Name);
            }
        }


        /// <summary>
        /// Determines if the specified Identity is equal to the current Identity. 
        /// </summary>
        /// <param name="other">The Identity to test the identity against.</param>
        /// <returns>True if the comparison is successful, false otherwise.</returns>
        public bool Equals(Identity other)
        {
            // generate the key based on the 'category/type/lang/name' attributes of the other 
            // identity and compare that to this identity.           
            return string.CompareOrdinal(Key, other.Key) == 0;
        }
        #endregion
    }
}
