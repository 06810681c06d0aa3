/*
 * Decodes Deflate-style Huffman codes using a two-level table built from per-symbol code lengths.
 * Codes of up to 9 bits sit directly in a 512-entry primary table indexed by the next 9 input
 * bits. Longer codes are reached through a negative primary entry that points to a subtable.
 * ReadSymbol peeks bits from a BitInput and drops only as many as the matched code uses, and the
 * static constructor builds the two fixed trees once.
 */
using System;

/// <summary>
/// Lookup table for decoding Huffman codes.
/// </summary>
sealed class HuffmanTree
{

	static HuffmanTree()
	{
		byte[] length;
		try
		{
			// Fixed literal/length lengths: 144 symbols of 8 bits, then 112 of 9, 24 of 7 and 8 of
			// 8.
			length = new byte[288];
			int n;
			for (n = 0; n < 144; ) length[n++] = 8;
			while (n < 256) length[n++] = 9;
			while (n < 280) length[n++] = 7;
			while (n < 288) length[n++] = 8;
			FixedLiteralTree = new HuffmanTree(length);

			length = new byte[32];
			n = 0;
			while (n < 32) length[n++] = 5;
			FixedDistanceTree = new HuffmanTree(length);
		}
		catch (Exception)
		{
			throw new HuffmanException(StringLookup.ResolveString(674357262));
		}
	}

	public HuffmanTree(byte[] codeLengths)
	{
		BuildTree(codeLengths);
	}

	private void BuildTree(byte[] codeLengths)
	{
		int[] blCount = new int[16];
		int[] nextCode = new int[16];
		for (int i = 0; i < codeLengths.Length; i++)
		{
			int bits = codeLengths[i];
			if (bits > 0)
			{
				blCount[bits]++;
			}
		}
		int code = 0;
		int treeSize = 512;
		// Canonical codes are kept left-aligned in 16 bits, so each length adds its count shifted
		// by 16 - bits. For lengths 10 and up, the span is masked to whole 9-bit prefixes (steps
		// of 128), and each prefix adds 2^(bits-9) subtable entries.
		for (int bits = 1; bits <= 15; bits++)
		{
			nextCode[bits] = code;
			code += blCount[bits] << 16 - bits;
			if (bits >= 10)
			{
				int start = nextCode[bits] & 130944;
				int end = code & 130944;
				treeSize += end - start >> 16 - bits;
			}
		}
		tree = new short[treeSize];
		int treePtr = 512;
		for (int bits = 15; bits >= 10; bits--)
		{
			int end = code & 130944;
			code -= blCount[bits] << 16 - bits;
			int start = code & 130944;
			for (int i = start; i < end; i += 128)
			{
				// The primary entry for a long prefix holds the negated subtable offset shifted
				// left by 4, with a bit length in the low 4 bits.
				tree[BitReverser.Reverse16(i)] = (short)(-treePtr << 4 | bits);
				treePtr += 1 << bits - 9;
			}
		}
		for (int i = 0; i < codeLengths.Length; i++)
		{
			int bits = codeLengths[i];
			if (bits != 0)
			{
				code = nextCode[bits];
				int revCode = BitReverser.Reverse16(code);
				if (bits <= 9)
				{
					// A code shorter than 9 bits fills every primary slot whose low bits match it;
					// for example, a 7-bit code fills 4 of the 512 slots.
					do
					{
						tree[revCode] = (short)(i << 4 | bits);
						revCode += 1 << bits;
					}
					while (revCode < 512);
				}
				else
				{
					int subTree = tree[revCode & 511];
					int treeLen = 1 << (subTree & 15);
					subTree = -(subTree >> 4);
					do
					{
						tree[subTree | revCode >> 9] = (short)(i << 4 | bits);
						revCode += 1 << bits;
					}
					while (revCode < treeLen);
				}
				// Advancing the next code by one unit at this length keeps codes of equal length
				// consecutive in symbol order.
				nextCode[bits] = code + (1 << 16 - bits);
			}
		}
	}

	public int ReadSymbol(BitInput input)
	{
		int lookahead = input.PeekBits(9);
		if (lookahead >= 0)
		{
			short symbol = tree[lookahead];
			if (symbol >= 0)
			{
				input.DropBits(symbol & 15);
				return symbol >> 4;
			}
			int subtree = -(symbol >> 4);
			int bitlen = symbol & 15;
			if ((lookahead = input.PeekBits(bitlen)) >= 0)
			{
				symbol = tree[subtree | lookahead >> 9];
				input.DropBits(symbol & 15);
				return symbol >> 4;
			}
			// When too few bits are buffered for the subtable width, the lookup uses what is
			// available and returns -1 if the matched code is longer than that.
			int available = input.GetAvailableBits();
			lookahead = input.PeekBits(available);
			symbol = tree[subtree | lookahead >> 9];
			if ((symbol & 15) <= available)
			{
				input.DropBits(symbol & 15);
				return symbol >> 4;
			}
			return -1;
		}
		else
		{
			int available = input.GetAvailableBits();
			lookahead = input.PeekBits(available);
			short symbol = tree[lookahead];
			if (symbol >= 0 && (symbol & 15) <= available)
			{
				input.DropBits(symbol & 15);
				return symbol >> 4;
			}
			return -1;
		}
	}

	/// <summary>
	/// Tree for the fixed literal/length code.
	/// </summary>
	public static HuffmanTree FixedLiteralTree;
	/// <summary>
	/// Tree for the fixed distance code.
	/// </summary>
	public static HuffmanTree FixedDistanceTree;

	private short[] tree;
}
