/// <summary>
/// The kinds of token a CodecBase reads. The codec leaves the bounds of each token in the
/// ParseCursor it is given.
/// </summary>
internal enum XmlToken
{
	// The bytes end before the token does; the caller keeps them and waits for more. PartialChar
	// means they end inside the first character of a data token.
	PartialToken,
	PartialChar,
	ExtensibleToken,

	// <?xml ...?> and any other <?target ...?>.
	XML_DECL,
	PI,

	// Tags. Start tags carry their name end and attributes.
	START_TAG_NO_ATTS,
	START_TAG_WITH_ATTS,
	EMPTY_ELEMENT_NO_ATTS,
	EMPTY_ELEMENT_WITH_ATTS,
	END_TAG,

	// Character data: a run of characters, one line break, or in an attribute value one tab.
	DATA_CHARS,
	DATA_NEWLINE,
	ATTRIBUTE_VALUE_S,

	// References: &amp; &lt; &gt; &quot; &apos;, a character that fits one UTF-16 unit, one that
	// needs a surrogate pair, and any other (undeclared) entity.
	MAGIC_ENTITY_REF,
	CHAR_REF,
	CHAR_PAIR_REF,
	ENTITY_REF,

	COMMENT,
	CDATA_SECT_OPEN,
	CDATA_SECT_CLOSE
}
