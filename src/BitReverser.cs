/// <summary>
/// Bit reversal for Huffman codes, which deflate sends starting at their most significant bit
/// while the bit streams here are read and written least significant bit first.
/// </summary>
internal static class BitReverser
{
	/// <summary>
	/// Reverses a code kept left-aligned in 16 bits: a code of n bits comes back in the low n bits,
	/// first bit lowest.
	/// </summary>
	public static short Reverse16(int code)
	{
		int reversed = 0;
		for (int i = 0; i < 16; i++)
		{
			reversed = reversed << 1 | (code & 1);
			code >>= 1;
		}
		return (short)reversed;
	}
}
