using System.Xml.Linq;

namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// The stream header of a client stream: it declares the stream prefix and the client
    /// namespace as the default one.
    /// </summary>
    public class Stream : Matrix.Xmpp.Base.Stream
    {
        public Stream()
        {
            Add(new XAttribute(XNamespace.Xmlns + Name.LocalName, Name.NamespaceName));
            Add(new XAttribute("xmlns", StringTable.GetString(674361978)));
        }
    }
}
