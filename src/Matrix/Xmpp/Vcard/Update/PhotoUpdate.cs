/*
 * Builds the vCard update x element, which carries the SHA-1 hash of the current avatar image in a
 * single child tag.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Vcard.Update
{
    public partial class PhotoUpdate : XmppXElement
    {
        public PhotoUpdate() { }

        /// <summary>
        /// Creates a vcard update x element.
        /// </summary>
        /// <param name="photo">The Sha1 hash of avatar image payload to create the x element with.</param>        
        public PhotoUpdate(string photo)
            :   this()
        {
            // A null hash takes the RemoveTag branch and leaves the element without the child tag,
            // while an empty string is passed to SetTag like any other value.
            Photo   = photo;
        }

        #region << Properties >>        
        /// <summary>
        /// The SHA-1 hash of the avatar image payload.
        /// </summary>
        public string Photo
        {
            get { return GetTag(StringLookup.ResolveString(674340266)); }
            set
            {
                // don't write empty tags
                if (value == null)
                    RemoveTag(StringLookup.ResolveString(674340266));
                else
                    SetTag(StringLookup.ResolveString(674340266), value);
            }
        }
        #endregion
    }
}
