using Matrix.Xml;
using Matrix.Xmpp.Compression;

internal sealed partial class CompressionMethodElement : Method
{
    public CompressionMethodElement() { }

    /// <summary>
    /// Element text is the member's NameAttribute name, or its member name when the attribute is
    /// absent.
    /// </summary>
    public CompressionMethodElement(Methods method) : this()
    {
        Value = method.GetDisplayName();
    }
}
