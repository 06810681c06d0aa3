/// <summary>
/// How the deflater looks for matches.
/// </summary>
internal enum DeflateStrategy
{
	/// <summary>Lazy LZ77 matching.</summary>
	Default,
	/// <summary>Matches of 5 bytes or less are sent as literals (data with small random values).</summary>
	Filtered,
	/// <summary>No matching: Huffman coding of literals only.</summary>
	HuffmanOnly
}
