using System;
using System.Text;

/// <summary>
/// Reads XML tokens from UTF-8 bytes. For a complete token it stores in the cursor the index just
/// past the token (SetEndIndex); a tag also gets the index just past its name (SetNameEnd) and a
/// start tag its attributes as Add(nameStart, nameEnd, valueStart, valueEnd, literal), the value
/// bounds excluding the quotes and literal meaning the value holds no reference and no tab or line
/// break. A reference stores its character (SetStartChar), and the low surrogate of a pair too
/// (SetEndChar). Malformed bytes throw ErrorDetailException with the offset of the offending byte.
/// </summary>
internal sealed class Utf8Decoder : CodecBase
{
	// Returned by the scanning helpers when the bytes end before the token does.
	private const int NeedMore = -1;

	public Utf8Decoder()
	{
	}

	public override int GetMinBytesPerChar()
	{
		return 1;
	}

	public override XmlToken XmlContentTok(byte[] buf, int off, int end, ParseCursor token)
	{
		token.Reset();
		if (off >= end)
			return XmlToken.PartialToken;
		switch (buf[off])
		{
			case (byte)'<':
				return ScanMarkup(buf, off, end, token);
			case (byte)'&':
				return ScanRef(buf, off, end, token);
			case (byte)']':
				return ScanRsqb(buf, off, end, token, false);
			case (byte)'\r':
			case (byte)'\n':
				token.SetEndIndex(off + 1);
				return XmlToken.DATA_NEWLINE;
		}
		return ScanData(buf, off, end, token, "<&]\r\n");
	}

	public override XmlToken XmlCdataTok(byte[] buf, int off, int end, ParseCursor token)
	{
		token.Reset();
		if (off >= end)
			return XmlToken.PartialToken;
		switch (buf[off])
		{
			case (byte)']':
				return ScanRsqb(buf, off, end, token, true);
			case (byte)'\r':
			case (byte)'\n':
				token.SetEndIndex(off + 1);
				return XmlToken.DATA_NEWLINE;
		}
		return ScanData(buf, off, end, token, "]\r\n");
	}

	public override XmlToken XmlAttributeValueTok(byte[] buf, int off, int end, ParseCursor token)
	{
		token.Reset();
		if (off >= end)
			return XmlToken.PartialToken;
		switch (buf[off])
		{
			case (byte)'&':
				return ScanRef(buf, off, end, token);
			case (byte)'<':
				throw new ErrorDetailException(off);
			case (byte)'\t':
				token.SetEndIndex(off + 1);
				return XmlToken.ATTRIBUTE_VALUE_S;
			case (byte)'\r':
			case (byte)'\n':
				token.SetEndIndex(off + 1);
				return XmlToken.DATA_NEWLINE;
		}
		return ScanData(buf, off, end, token, "&<\t\r\n");
	}

	/// <summary>
	/// Reads characters up to the first ASCII byte listed in stops, the end of the bytes, or a
	/// character the bytes end inside of.
	/// </summary>
	private static XmlToken ScanData(byte[] buf, int off, int end, ParseCursor token, string stops)
	{
		int pos = off;
		while (pos < end && stops.IndexOf((char)buf[pos]) < 0)
		{
			int len;
			Decode(buf, pos, end, out len);
			if (len == 0)
				break;
			pos += len;
		}
		if (pos == off)
			return XmlToken.PartialChar;
		token.SetEndIndex(pos);
		return XmlToken.DATA_CHARS;
	}

	/// <summary>
	/// A ']' is data unless it starts "]]&gt;", which closes a CDATA section and may not appear in
	/// content.
	/// </summary>
	private static XmlToken ScanRsqb(byte[] buf, int off, int end, ParseCursor token, bool inCdata)
	{
		if ((off + 1 < end && buf[off + 1] != ']') || (off + 2 < end && buf[off + 2] != '>'))
		{
			token.SetEndIndex(off + 1);
			return XmlToken.DATA_CHARS;
		}
		if (off + 2 >= end)
			return XmlToken.PartialToken;
		if (!inCdata)
			throw new ErrorDetailException(off);
		token.SetEndIndex(off + 3);
		return XmlToken.CDATA_SECT_CLOSE;
	}

	/// <summary>
	/// Reads a reference starting at the '&amp;' at off.
	/// </summary>
	private static XmlToken ScanRef(byte[] buf, int off, int end, ParseCursor token)
	{
		if (off + 1 >= end)
			return XmlToken.PartialToken;
		if (buf[off + 1] == '#')
			return ScanCharRef(buf, off + 2, end, token);
		int pos = ScanName(buf, off + 1, end);
		if (pos == NeedMore)
			return XmlToken.PartialToken;
		if (buf[pos] != ';')
			throw new ErrorDetailException(pos);
		token.SetEndIndex(pos + 1);
		char c;
		switch (Encoding.UTF8.GetString(buf, off + 1, pos - off - 1))
		{
			case "amp": c = '&'; break;
			case "lt": c = '<'; break;
			case "gt": c = '>'; break;
			case "quot": c = '"'; break;
			case "apos": c = '\''; break;
			default: return XmlToken.ENTITY_REF;
		}
		token.SetStartChar(c);
		return XmlToken.MAGIC_ENTITY_REF;
	}

	/// <summary>
	/// Reads the digits of "&amp;#65;" or "&amp;#x41;" starting at pos, just past the '#'.
	/// </summary>
	private static XmlToken ScanCharRef(byte[] buf, int pos, int end, ParseCursor token)
	{
		int radix = 10;
		if (pos < end && buf[pos] == 'x')
		{
			radix = 16;
			pos++;
		}
		int start = pos;
		int value = 0;
		for (;; pos++)
		{
			if (pos >= end)
				return XmlToken.PartialToken;
			if (buf[pos] == ';' && pos > start)
				break;
			int digit = "0123456789abcdef".IndexOf(char.ToLowerInvariant((char)buf[pos]));
			if (digit < 0 || digit >= radix)
				throw new ErrorDetailException(pos);
			value = value * radix + digit;
			if (value > 0x10FFFF)
				throw new ErrorDetailException(pos);
		}
		if (!IsXmlChar(value))
			throw new ErrorDetailException(start);
		token.SetEndIndex(pos + 1);
		string s = char.ConvertFromUtf32(value);
		token.SetStartChar(s[0]);
		if (s.Length == 1)
			return XmlToken.CHAR_REF;
		token.SetEndChar(s[1]);
		return XmlToken.CHAR_PAIR_REF;
	}

	/// <summary>
	/// Reads the markup starting at the '&lt;' at off.
	/// </summary>
	private static XmlToken ScanMarkup(byte[] buf, int off, int end, ParseCursor token)
	{
		if (off + 1 >= end)
			return XmlToken.PartialToken;
		switch (buf[off + 1])
		{
			case (byte)'!':
				return ScanDeclaration(buf, off, end, token);
			case (byte)'?':
				return ScanPi(buf, off, end, token);
			case (byte)'/':
				return ScanEndTag(buf, off, end, token);
		}
		return ScanStartTag(buf, off, end, token);
	}

	/// <summary>
	/// Reads "&lt;!--" up to its "--&gt;", or "&lt;![CDATA[". Document type and other declarations
	/// are not taken.
	/// </summary>
	private static XmlToken ScanDeclaration(byte[] buf, int off, int end, ParseCursor token)
	{
		int comment = Match(buf, off, end, "<!--");
		int cdata = Match(buf, off, end, "<![CDATA[");
		if (cdata > 0)
		{
			token.SetEndIndex(off + 9);
			return XmlToken.CDATA_SECT_OPEN;
		}
		if (comment <= 0)
		{
			if (comment < 0 && cdata < 0)
				throw new ErrorDetailException(off);
			return XmlToken.PartialToken;
		}
		for (int pos = off + 4;;)
		{
			// The comment cannot end before pos + 3.
			if (pos + 2 >= end)
				return XmlToken.PartialToken;
			if (buf[pos] == '-' && buf[pos + 1] == '-')
			{
				if (buf[pos + 2] != '>')
					throw new ErrorDetailException(pos);
				token.SetEndIndex(pos + 3);
				return XmlToken.COMMENT;
			}
			int len;
			Decode(buf, pos, end, out len);
			if (len == 0)
				return XmlToken.PartialToken;
			pos += len;
		}
	}

	/// <summary>
	/// Reads "&lt;?target ...?&gt;". The target "xml" makes it the XML declaration.
	/// </summary>
	private static XmlToken ScanPi(byte[] buf, int off, int end, ParseCursor token)
	{
		int pos = ScanName(buf, off + 2, end);
		if (pos == NeedMore)
			return XmlToken.PartialToken;
		string target = Encoding.UTF8.GetString(buf, off + 2, pos - off - 2);
		if (string.Equals(target, "xml", StringComparison.OrdinalIgnoreCase) && target != "xml")
			throw new ErrorDetailException(off + 2);
		if (buf[pos] != '?' && !IsSpace(buf[pos]))
			throw new ErrorDetailException(pos);
		for (;;)
		{
			if (pos + 1 >= end)
				return XmlToken.PartialToken;
			if (buf[pos] == '?' && buf[pos + 1] == '>')
				break;
			int len;
			Decode(buf, pos, end, out len);
			if (len == 0)
				return XmlToken.PartialToken;
			pos += len;
		}
		token.SetEndIndex(pos + 2);
		return target == "xml" ? XmlToken.XML_DECL : XmlToken.PI;
	}

	/// <summary>
	/// Reads "&lt;/name&gt;", white space allowed before the '&gt;'.
	/// </summary>
	private static XmlToken ScanEndTag(byte[] buf, int off, int end, ParseCursor token)
	{
		int pos = ScanName(buf, off + 2, end);
		if (pos == NeedMore)
			return XmlToken.PartialToken;
		token.SetNameEnd(pos);
		pos = SkipSpace(buf, pos, end);
		if (pos >= end)
			return XmlToken.PartialToken;
		if (buf[pos] != '>')
			throw new ErrorDetailException(pos);
		token.SetEndIndex(pos + 1);
		return XmlToken.END_TAG;
	}

	/// <summary>
	/// Reads "&lt;name a='1' b=\"2\"&gt;" or its self-closing form. A name repeated among the
	/// attributes throws from ParseCursor.ValidateMatches.
	/// </summary>
	private static XmlToken ScanStartTag(byte[] buf, int off, int end, ParseCursor token)
	{
		int pos = ScanName(buf, off + 1, end);
		if (pos == NeedMore)
			return XmlToken.PartialToken;
		token.SetNameEnd(pos);
		for (;;)
		{
			int next = SkipSpace(buf, pos, end);
			if (next >= end)
				return XmlToken.PartialToken;
			bool atts = token.GetCount() > 0;
			if (buf[next] == '>')
			{
				token.ValidateMatches(buf);
				token.SetEndIndex(next + 1);
				return atts ? XmlToken.START_TAG_WITH_ATTS : XmlToken.START_TAG_NO_ATTS;
			}
			if (buf[next] == '/')
			{
				if (next + 1 >= end)
					return XmlToken.PartialToken;
				if (buf[next + 1] != '>')
					throw new ErrorDetailException(next + 1);
				token.ValidateMatches(buf);
				token.SetEndIndex(next + 2);
				return atts ? XmlToken.EMPTY_ELEMENT_WITH_ATTS : XmlToken.EMPTY_ELEMENT_NO_ATTS;
			}
			// An attribute is set off by white space from the name or value before it.
			if (next == pos)
				throw new ErrorDetailException(pos);
			pos = ScanAttribute(buf, next, end, token);
			if (pos == NeedMore)
				return XmlToken.PartialToken;
		}
	}

	/// <summary>
	/// Reads name="value" at pos, adds its bounds to the cursor and returns the index past the
	/// closing quote, or NeedMore.
	/// </summary>
	private static int ScanAttribute(byte[] buf, int pos, int end, ParseCursor token)
	{
		int nameStart = pos;
		int nameEnd = ScanName(buf, pos, end);
		if (nameEnd == NeedMore)
			return NeedMore;
		pos = SkipSpace(buf, nameEnd, end);
		if (pos >= end)
			return NeedMore;
		if (buf[pos] != '=')
			throw new ErrorDetailException(pos);
		pos = SkipSpace(buf, pos + 1, end);
		if (pos >= end)
			return NeedMore;
		byte quote = buf[pos];
		if (quote != '"' && quote != '\'')
			throw new ErrorDetailException(pos);
		int valueStart = ++pos;
		bool literal = true;
		for (;;)
		{
			if (pos >= end)
				return NeedMore;
			byte b = buf[pos];
			if (b == quote)
				break;
			if (b == '<')
				throw new ErrorDetailException(pos);
			int len;
			if (b == '&')
			{
				// A malformed reference fails the tag here; its value is read later by
				// XmlAttributeValueTok. The token end this sets is overwritten when the tag ends.
				if (ScanRef(buf, pos, end, token) == XmlToken.PartialToken)
					return NeedMore;
				len = token.GetEndIndex() - pos;
				literal = false;
			}
			else
			{
				literal &= b != '\t' && b != '\r' && b != '\n';
				Decode(buf, pos, end, out len);
				if (len == 0)
					return NeedMore;
			}
			pos += len;
		}
		token.Add(nameStart, nameEnd, valueStart, pos, literal);
		return pos + 1;
	}

	/// <summary>
	/// Returns the index just past the name starting at pos, or NeedMore when the bytes end
	/// first: a name ends only at the byte after it.
	/// </summary>
	private static int ScanName(byte[] buf, int pos, int end)
	{
		for (int start = pos; pos < end; )
		{
			int len;
			int c = Decode(buf, pos, end, out len);
			if (len == 0)
				return NeedMore;
			if (!IsNameChar(c, pos == start))
			{
				if (pos == start)
					throw new ErrorDetailException(pos);
				return pos;
			}
			pos += len;
		}
		return NeedMore;
	}

	private static int SkipSpace(byte[] buf, int pos, int end)
	{
		while (pos < end && IsSpace(buf[pos]))
			pos++;
		return pos;
	}

	private static bool IsSpace(byte b)
	{
		return b == ' ' || b == '\t' || b == '\r' || b == '\n';
	}

	/// <summary>
	/// Returns 1 when the bytes at pos spell s, 0 when they end while still matching it, -1 else.
	/// </summary>
	private static int Match(byte[] buf, int pos, int end, string s)
	{
		for (int i = 0; i < s.Length; i++, pos++)
		{
			if (pos >= end)
				return 0;
			if (buf[pos] != s[i])
				return -1;
		}
		return 1;
	}

	/// <summary>
	/// Decodes the character at pos and sets len to its byte count, or to 0 when the bytes end
	/// inside it. Throws on bytes that are not shortest-form UTF-8 or on a character XML does
	/// not allow.
	/// </summary>
	private static int Decode(byte[] buf, int pos, int end, out int len)
	{
		int b = buf[pos];
		int need, c;
		// Bounds of the second byte, narrowed to rule out overlong forms, surrogates and
		// characters past U+10FFFF.
		int low = 0x80, high = 0xBF;
		if (b < 0x80)
		{
			need = 0;
			c = b;
		}
		else if (b >= 0xC2 && b < 0xE0)
		{
			need = 1;
			c = b & 0x1F;
		}
		else if (b >= 0xE0 && b < 0xF0)
		{
			need = 2;
			c = b & 0x0F;
			if (b == 0xE0) low = 0xA0;
			if (b == 0xED) high = 0x9F;
		}
		else if (b >= 0xF0 && b < 0xF5)
		{
			need = 3;
			c = b & 0x07;
			if (b == 0xF0) low = 0x90;
			if (b == 0xF4) high = 0x8F;
		}
		else
			throw new ErrorDetailException(pos);
		for (int i = 1; i <= need; i++)
		{
			if (pos + i >= end)
			{
				len = 0;
				return -1;
			}
			int next = buf[pos + i];
			if (next < low || next > high)
				throw new ErrorDetailException(pos + i);
			low = 0x80;
			high = 0xBF;
			c = (c << 6) | (next & 0x3F);
		}
		if (!IsXmlChar(c))
			throw new ErrorDetailException(pos);
		len = need + 1;
		return c;
	}

	private static bool IsXmlChar(int c)
	{
		return c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF)
			|| (c >= 0xE000 && c <= 0xFFFD) || (c >= 0x10000 && c <= 0x10FFFF);
	}

	/// <summary>
	/// The NameStartChar and NameChar classes of XML 1.0 (fifth edition).
	/// </summary>
	private static bool IsNameChar(int c, bool first)
	{
		if (c < 0x80)
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || c == ':'
				|| (!first && ((c >= '0' && c <= '9') || c == '-' || c == '.'));
		if (!first && (c == 0xB7 || (c >= 0x300 && c <= 0x36F) || c == 0x203F || c == 0x2040))
			return true;
		return (c >= 0xC0 && c <= 0x2FF && c != 0xD7 && c != 0xF7)
			|| (c >= 0x370 && c <= 0x1FFF && c != 0x37E)
			|| c == 0x200C || c == 0x200D
			|| (c >= 0x2070 && c <= 0x218F)
			|| (c >= 0x2C00 && c <= 0x2FEF)
			|| (c >= 0x3001 && c <= 0xD7FF)
			|| (c >= 0xF900 && c <= 0xFDCF)
			|| (c >= 0xFDF0 && c <= 0xFFFD)
			|| (c >= 0x10000 && c <= 0xEFFFF);
	}
}
