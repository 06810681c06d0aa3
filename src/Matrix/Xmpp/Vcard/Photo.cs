/*
 * Represents a vCard photo element that holds an image either embedded as base64 text in one child
 * tag or as an external URI in another, plus a type tag naming the image format. The byte
 * constructor fills the embedded tag through Binval and derives the type from the ImageFormat,
 * while the Uri constructor stores only the absolute URI. Reading Image decodes the embedded data
 * when it is present, otherwise downloads from the URI, and turns every failure into null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;

using Matrix.Xml;

namespace Matrix.Xmpp.Vcard
{
    public partial class Photo : XmppXElement
    {
        public Photo() { }

        public Photo(byte[] imageBytes, ImageFormat imageFormat)
            :   this()
        {
            SetBinaryValue(imageBytes);
            SetTypeFromFormat(imageFormat);
        }

        public Photo(Uri uri)
            : this()
        {
            SetExternalUri(uri.AbsoluteUri);
        }

        /// <summary>
        /// Gets the image as a System.Drawing.Image. The Image class is
        /// defined in the System.Drawing namespace.
        /// </summary>
        public Image Image
        {
            get
            {
                try
                {
                    if (HasTag(StringLookup.ResolveString(674339394)))
                    {
                        // The embedded tag is checked first, so it wins over the external URI when
                        // both are present.
                        byte[] imageBytes = Convert.FromBase64String(GetTag(StringLookup.ResolveString(674339394)));
                        MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);

                        return new Bitmap(ms);
                    }
                    else if(HasTag(StringLookup.ResolveString(674339453)))
                    {
                        Uri externalUri;
                        // Only absolute http or https addresses are fetched, so a relative URI or
                        // another scheme such as file or ftp returns null without making any
                        // request.
                        if (!Uri.TryCreate(GetExternalUri(), UriKind.Absolute, out externalUri)
                            || (externalUri.Scheme != Uri.UriSchemeHttp && externalUri.Scheme != Uri.UriSchemeHttps))
                            return null;

                        WebRequest webreq = WebRequest.Create(externalUri);
                        // The image is copied out so the response and its connection can be
                        // closed; a Bitmap needs its stream for as long as it lives.
                        using (WebResponse webres = webreq.GetResponse())
                        {
                            MemoryStream ms = new MemoryStream();
                            webres.GetResponseStream().CopyTo(ms);
                            return new Bitmap(ms);
                        }
                    }
                    // Reached when neither the embedded tag nor the external tag exists.
                    return null;
                }
                catch
                {
                    // Bad base64, data that is not a readable image and network errors all end
                    // here, so callers get null instead of an exception.
                    return null;
                }
            }
        }

        public string Type
        {
            get { return GetTag(StringLookup.ResolveString(674339432)); }
            set { SetTag(StringLookup.ResolveString(674339432), value); }
        }

        /// <summary>
        /// Gets or sets the Binval content of the photo.
        /// </summary>
        public byte[] Binval
        {
            get 
            {
                if(HasTag(StringLookup.ResolveString(674339394)))
                    return Convert.FromBase64String(GetTag(StringLookup.ResolveString(674339394)));

                return null;
            }
            // The bytes are stored as base64 with line breaks, which Convert inserts every 76
            // characters, and the getter can still decode them because FromBase64String ignores
            // that whitespace.
            set { SetTag(StringLookup.ResolveString(674339394), Convert.ToBase64String(value, Base64FormattingOptions.InsertLineBreaks)); }
        }

        #region << Properties >>
        internal string GetExternalUri()
        {
            return GetTag(StringLookup.ResolveString(674339453));
        }

        internal void SetExternalUri(string uri)
        {
            SetTag(StringLookup.ResolveString(674339453), uri);
        }
        
        internal void SetTypeFromFormat(ImageFormat imageFormat)
        {
            // Formats other than JPEG, PNG, GIF and TIFF match no branch, so Type is overwritten
            // with an empty string rather than left unchanged.
            string format = string.Empty;

            if(ImageFormat.Jpeg.Equals(imageFormat))
            {
                format = StringLookup.ResolveString(674339429);
            }
            else if(ImageFormat.Png.Equals(imageFormat))
            {
                format = StringLookup.ResolveString(674339348);
            }
            else if(ImageFormat.Gif.Equals(imageFormat))
            {
                format = StringLookup.ResolveString(674339332);
            }
            else if (ImageFormat.Tiff.Equals(imageFormat))
            {
                format = StringLookup.ResolveString(674339380);
            }
            Type = format;
        }

        internal void SetBinaryValue(byte[] imageBytes)
        {
            Binval = imageBytes;
        }        
        #endregion
    }
}
