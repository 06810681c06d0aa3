using System.Globalization;
using Matrix.Xml;

namespace Matrix.Xmpp.StreamInitiation.Profile.FileTansfer
{
    /// <summary>
    /// The offered file of the file transfer profile (XEP-0096): name and size in bytes as
    /// attributes, the description as a child tag.
    /// </summary>
    public class File : XmppXElement
    {
        public string FileName
        {
            get { return GetAttribute("name"); }
            set { SetAttribute("name", value); }
        }

        public long Size
        {
            get
            {
                long size;
                long.TryParse(GetAttribute("size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out size);
                return size;
            }
            set { SetAttribute("size", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string Description
        {
            get { return GetTag("desc"); }
            set { SetTag("desc", value); }
        }
    }
}
