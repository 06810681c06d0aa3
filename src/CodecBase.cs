/// <summary>
/// Reads XML tokens from bytes in one character encoding. Each method reads the one token that
/// starts at <c>off</c>, reads no byte at or past <c>end</c> (an index, not a count), resets
/// <c>token</c> and leaves the token's bounds in it.
/// </summary>
internal abstract class CodecBase
{
	/// <summary>
	/// Reads a token of element content: a tag, character data, a reference, a comment, a
	/// processing instruction or the start of a CDATA section.
	/// </summary>
	public abstract XmlToken XmlContentTok(byte[] buf, int off, int end, ParseCursor token);

	/// <summary>
	/// Reads a token inside a CDATA section: character data or the closing "]]&gt;".
	/// </summary>
	public abstract XmlToken XmlCdataTok(byte[] buf, int off, int end, ParseCursor token);

	/// <summary>
	/// Reads a token of an attribute value given without its quotes: character data, white space
	/// or a reference.
	/// </summary>
	public abstract XmlToken XmlAttributeValueTok(byte[] buf, int off, int end, ParseCursor token);

	/// <summary>
	/// The number of bytes of the narrowest character, such as the '&lt;' of a tag.
	/// </summary>
	public abstract int GetMinBytesPerChar();
}
