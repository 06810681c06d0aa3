using Matrix.Xml;


namespace Matrix.Xmpp.Compression
{
    public partial class Method: XmppXElement
    {
        public Method(Methods method): this()
        {
            Value = method.ToStringType();
        }


        /// <summary>
        /// Reads the method from the element text, so the text must match a known method name.
        /// </summary>
        public Methods CompressionMethod
        {
            get { return Value.GetUsingAttribValue<Methods>(); }
            set { this.Value = value.ToStringType();}
        }
    }
}
