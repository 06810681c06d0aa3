/*
 * Compression method element that stores the method's display name as text; CompressionMethod
 * parses that text back by name and writes it the same way.
 */
using Matrix.Xml;


namespace Matrix.Xmpp.Compression
{
    public partial class Method: XmppXElement
    {
        public Method() { }

        public Method(Methods method): this()
        {
            Value = EnumNameConverter.GetDisplayName(method);
        }


        public Methods CompressionMethod
        {
            get { return EnumParser.ParseByName<Methods>(Value); }
            set { this.Value = EnumNameConverter.GetDisplayName(value);}
        }
    }
}
