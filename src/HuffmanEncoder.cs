using System;

/// <summary>
/// Huffman code of the deflater: code lengths built from symbol frequencies, canonical codes
/// (RFC 1951, 3.2.2) kept bit-reversed for the least-significant-bit-first output.
/// </summary>
internal sealed class HuffmanEncoder
{
	/// <summary>Fixed literal/length code (RFC 1951, 3.2.6).</summary>
	public static readonly HuffmanEncoder FixedLiterals;

	/// <summary>Fixed distance code.</summary>
	public static readonly HuffmanEncoder FixedDistances;

	public readonly byte[] Lengths;

	private readonly short[] codes;

	static HuffmanEncoder()
	{
		byte[] lengths = new byte[288];
		for (int i = 0; i < 288; i++)
		{
			lengths[i] = (byte)(i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8);
		}
		FixedLiterals = new HuffmanEncoder(lengths);
		lengths = new byte[30];
		for (int i = 0; i < 30; i++)
		{
			lengths[i] = 5;
		}
		FixedDistances = new HuffmanEncoder(lengths);
	}

	public HuffmanEncoder(byte[] lengths)
	{
		Lengths = lengths;
		codes = new short[lengths.Length];
		int[] next = new int[16];
		foreach (byte length in lengths)
		{
			next[length]++;
		}
		for (int bits = 1, code = 0; bits < 16; bits++)
		{
			int count = next[bits];
			next[bits] = code;
			code = (code + count) << 1;
		}
		for (int i = 0; i < lengths.Length; i++)
		{
			int length = lengths[i];
			if (length != 0)
			{
				codes[i] = BitReverser.Reverse16(next[length]++ << 16 - length);
			}
		}
	}

	/// <summary>
	/// An optimal code for the frequencies with no code longer than maxBits.
	/// </summary>
	public HuffmanEncoder(int[] frequencies, int maxBits)
		: this(BuildLengths(frequencies, maxBits))
	{
	}

	public void Write(PendingBuffer output, int symbol)
	{
		output.WriteBits(codes[symbol] & 0xFFFF, Lengths[symbol]);
	}

	/// <summary>
	/// Bits that these frequencies cost in this code.
	/// </summary>
	public int Cost(int[] frequencies)
	{
		int bits = 0;
		for (int i = 0; i < frequencies.Length; i++)
		{
			bits += frequencies[i] * Lengths[i];
		}
		return bits;
	}

	private static byte[] BuildLengths(int[] frequencies, int maxBits)
	{
		int n = frequencies.Length;
		int[] weights = (int[])frequencies.Clone();
		// A code needs two symbols at least (a single one would get no bits); unused symbols fill in.
		for (int i = 0, used = Array.FindAll(weights, w => w > 0).Length; used < 2; i++)
		{
			if (weights[i] == 0)
			{
				weights[i] = 1;
				used++;
			}
		}
		byte[] lengths = new byte[n];
		while (true)
		{
			int leafCount = 0;
			int[] leaves = new int[n];
			for (int i = 0; i < n; i++)
			{
				if (weights[i] > 0)
				{
					leaves[leafCount++] = i;
				}
			}
			// Nodes 0..leafCount-1 are the leaves by rising weight; the merged nodes follow in the
			// order they are made, which is also by rising weight, so the two lightest nodes are
			// always at the heads of these two queues.
			int nodeCount = 2 * leafCount - 1;
			int[] weight = new int[nodeCount];
			int[] parent = new int[nodeCount];
			for (int i = 0; i < leafCount; i++)
			{
				weight[i] = weights[leaves[i]];
			}
			Array.Sort(weight, leaves, 0, leafCount);
			for (int next = leafCount, leaf = 0, merged = leafCount; next < nodeCount; next++)
			{
				int x = merged >= next || leaf < leafCount && weight[leaf] <= weight[merged] ? leaf++ : merged++;
				int y = merged >= next || leaf < leafCount && weight[leaf] <= weight[merged] ? leaf++ : merged++;
				weight[next] = weight[x] + weight[y];
				parent[x] = next;
				parent[y] = next;
			}
			int[] depth = new int[nodeCount];
			int maxDepth = 0;
			for (int i = nodeCount - 2; i >= 0; i--)
			{
				depth[i] = depth[parent[i]] + 1;
			}
			for (int i = 0; i < leafCount; i++)
			{
				lengths[leaves[i]] = (byte)depth[i];
				maxDepth = Math.Max(maxDepth, depth[i]);
			}
			if (maxDepth <= maxBits)
			{
				return lengths;
			}
			// Too deep: flatten the weights (halving, never to zero) and build again.
			for (int i = 0; i < n; i++)
			{
				if (weights[i] > 0)
				{
					weights[i] = (weights[i] + 1) >> 1;
				}
			}
		}
	}
}
