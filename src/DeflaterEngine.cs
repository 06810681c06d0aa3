using System;

/// <summary>
/// The deflate (RFC 1951) compressor under Compressor: lazy LZ77 matching over a 32 KB window
/// with hash chains, and block output as stored, fixed or dynamic Huffman blocks, whichever is
/// shortest. Also keeps the Adler-32 checksum of its input.
/// </summary>
internal sealed class DeflaterEngine
{
	private const int WindowSize = 32768;

	private const int HashSize = 32768;

	private const int MinMatch = 3;

	private const int MaxMatch = 258;

	// Bytes of lookahead that a match search needs: the longest match and the next hash.
	private const int MinLookahead = MaxMatch + MinMatch + 1;

	private const int MaxDistance = WindowSize - MinLookahead;

	// A block ends at this many symbols or input bytes. This keeps any block, stored or coded,
	// well inside the pending buffer, and the block's input inside the window until it is written.
	private const int MaxBlockSymbols = 16384;

	private const int MaxBlockBytes = 16384;

	// good length (shorter search above it), lazy length (no search for a longer match above it),
	// nice length (stop searching) and chain length, for levels 1-9. A lazy length of 3 makes the
	// low levels greedy.
	private static readonly int[,] LevelConfig =
	{
		{ 0, 0, 0, 0 },
		{ 4, 3, 8, 4 },
		{ 4, 3, 16, 8 },
		{ 4, 3, 32, 32 },
		{ 4, 4, 16, 16 },
		{ 8, 16, 32, 32 },
		{ 8, 16, 128, 128 },
		{ 8, 32, 128, 256 },
		{ 32, 128, 258, 1024 },
		{ 32, 258, 258, 4096 }
	};

	private readonly PendingBuffer pending;

	private readonly Adler32 adler = new Adler32();

	// Twice the window: input is appended after strstart and the upper half slides down when full.
	private readonly byte[] window = new byte[2 * WindowSize];

	private readonly int[] head = new int[HashSize];

	private readonly int[] prev = new int[WindowSize];

	private readonly byte[] symbolValues = new byte[MaxBlockSymbols];

	private readonly ushort[] symbolDistances = new ushort[MaxBlockSymbols];

	private readonly int[] literalFrequencies = new int[286];

	private readonly int[] distanceFrequencies = new int[30];

	private int symbolCount;

	private byte[] input;

	private int inputOffset;

	private int inputEnd;

	private int totalIn;

	private int strstart;

	private int lookahead;

	private int blockStart;

	// The byte at strstart - 1 is not yet sent; prevLength/prevMatch is the best match found there.
	private bool prevAvailable;

	private int prevLength;

	private int prevMatch;

	private bool finished;

	private int level;

	private DeflateStrategy strategy;

	private int goodLength;

	private int lazyLength;

	private int niceLength;

	private int maxChain;

	public DeflaterEngine(PendingBuffer pending)
	{
		this.pending = pending;
		Reset();
	}

	public void Reset()
	{
		adler.Reset();
		for (int i = 0; i < HashSize; i++)
		{
			head[i] = -1;
		}
		ClearBlock();
		input = null;
		inputOffset = inputEnd = totalIn = 0;
		strstart = lookahead = blockStart = 0;
		prevAvailable = finished = false;
		prevLength = MinMatch - 1;
	}

	public int GetChecksum()
	{
		return adler.Value;
	}

	public void ResetChecksum()
	{
		adler.Reset();
	}

	public int GetTotalIn()
	{
		return totalIn;
	}

	public bool NeedsInput()
	{
		return inputOffset == inputEnd;
	}

	public void SetInput(byte[] buffer, int offset, int count)
	{
		if (inputOffset < inputEnd)
		{
			throw new InvalidOperationException();
		}
		input = buffer;
		inputOffset = offset;
		inputEnd = offset + count;
	}

	public void SetLevel(int level)
	{
		this.level = level;
		goodLength = LevelConfig[level, 0];
		lazyLength = LevelConfig[level, 1];
		niceLength = LevelConfig[level, 2];
		maxChain = LevelConfig[level, 3];
	}

	public void SetStrategy(DeflateStrategy strategy)
	{
		this.strategy = strategy;
	}

	/// <summary>
	/// Puts the dictionary into the window (and the checksum) so that the data may refer to it.
	/// Only before any input.
	/// </summary>
	public void SetDictionary(byte[] buffer, int offset, int length)
	{
		adler.Update(buffer, offset, length);
		if (length > MaxDistance)
		{
			offset += length - MaxDistance;
			length = MaxDistance;
		}
		Array.Copy(buffer, offset, window, strstart, length);
		for (lookahead = length; lookahead > 0; lookahead--, strstart++)
		{
			Insert(strstart);
		}
		blockStart = strstart;
	}

	/// <summary>
	/// Compresses input. Writes at most one block to the pending buffer and then returns true;
	/// returns false when nothing more can be done: more input is needed or, with flush, all input
	/// has been written out in blocks, or, with finish, the final block has been written.
	/// </summary>
	public bool Deflate(bool flush, bool finish)
	{
		while (true)
		{
			FillWindow();
			bool drain = (flush || finish) && inputOffset == inputEnd;
			while (lookahead >= MinLookahead || drain && (lookahead > 0 || prevAvailable))
			{
				if (symbolCount == MaxBlockSymbols || strstart - blockStart >= MaxBlockBytes)
				{
					WriteBlock(false);
					return true;
				}
				if (lookahead == 0)
				{
					Record(0, window[strstart - 1]);
					prevAvailable = false;
				}
				else if (level == 0)
				{
					int n = Math.Min(lookahead, MaxBlockBytes - (strstart - blockStart));
					strstart += n;
					lookahead -= n;
				}
				else
				{
					Step();
				}
			}
			if (!drain)
			{
				if (inputOffset == inputEnd)
				{
					return false;
				}
				continue;
			}
			if (finish ? finished : symbolCount == 0 && blockStart == strstart)
			{
				return false;
			}
			WriteBlock(finish);
			finished = finish;
			return true;
		}
	}

	private void FillWindow()
	{
		if (strstart >= 2 * WindowSize - MinLookahead)
		{
			// blockStart is past the lower half here, as a block holds at most MaxBlockBytes plus
			// one match.
			Array.Copy(window, WindowSize, window, 0, WindowSize);
			strstart -= WindowSize;
			blockStart -= WindowSize;
			prevMatch -= WindowSize;
			for (int i = 0; i < HashSize; i++)
			{
				head[i] = head[i] >= WindowSize ? head[i] - WindowSize : -1;
			}
			for (int i = 0; i < WindowSize; i++)
			{
				prev[i] = prev[i] >= WindowSize ? prev[i] - WindowSize : -1;
			}
		}
		int count = Math.Min(inputEnd - inputOffset, 2 * WindowSize - strstart - lookahead);
		if (count > 0)
		{
			Array.Copy(input, inputOffset, window, strstart + lookahead, count);
			adler.Update(input, inputOffset, count);
			inputOffset += count;
			totalIn += count;
			lookahead += count;
		}
	}

	/// <summary>
	/// One step of lazy matching at strstart: a match found at strstart - 1 is sent unless the one
	/// at strstart is longer; otherwise the byte at strstart - 1 goes out as a literal.
	/// </summary>
	private void Step()
	{
		int candidate = Insert(strstart);
		int length = MinMatch - 1;
		int start = 0;
		if (candidate >= 0 && prevLength < lazyLength && strstart - candidate <= MaxDistance && strategy != DeflateStrategy.HuffmanOnly)
		{
			length = LongestMatch(candidate, out start);
			// A 3-byte match far back costs more than three literals.
			if (length <= 5 && (strategy == DeflateStrategy.Filtered || length == MinMatch && strstart - start > 4096))
			{
				length = MinMatch - 1;
			}
		}
		if (prevLength >= MinMatch && length <= prevLength)
		{
			Record(strstart - 1 - prevMatch, prevLength - MinMatch);
			for (int p = strstart + 1; p < strstart + prevLength - 1; p++)
			{
				Insert(p);
			}
			strstart += prevLength - 1;
			lookahead -= prevLength - 1;
			prevAvailable = false;
			prevLength = MinMatch - 1;
		}
		else
		{
			if (prevAvailable)
			{
				Record(0, window[strstart - 1]);
			}
			prevAvailable = true;
			prevLength = length;
			prevMatch = start;
			strstart++;
			lookahead--;
		}
	}

	/// <summary>
	/// Adds position p to its hash chain and returns the previous head of that chain (-1: none).
	/// </summary>
	private int Insert(int p)
	{
		if (p + MinMatch > strstart + lookahead)
		{
			return -1;
		}
		int hash = (int)((uint)(window[p] << 16 | window[p + 1] << 8 | window[p + 2]) * 2654435761u >> 17);
		int old = head[hash];
		prev[p & (WindowSize - 1)] = old;
		head[hash] = p;
		return old;
	}

	private int LongestMatch(int candidate, out int start)
	{
		int best = MinMatch - 1;
		start = 0;
		int maxLength = Math.Min(MaxMatch, lookahead);
		int nice = Math.Min(niceLength, maxLength);
		int chain = prevLength >= goodLength ? maxChain >> 2 : maxChain;
		int limit = strstart - MaxDistance;
		do
		{
			if (window[candidate + best] == window[strstart + best] && window[candidate] == window[strstart])
			{
				int length = 1;
				while (length < maxLength && window[candidate + length] == window[strstart + length])
				{
					length++;
				}
				if (length > best)
				{
					best = length;
					start = candidate;
					if (length >= nice)
					{
						break;
					}
				}
			}
			candidate = prev[candidate & (WindowSize - 1)];
		}
		while (candidate >= 0 && candidate >= limit && --chain > 0);
		return best;
	}

	/// <summary>
	/// Adds a symbol to the block: a literal (distance 0) or a match (value = length - 3).
	/// </summary>
	private void Record(int distance, int value)
	{
		symbolDistances[symbolCount] = (ushort)distance;
		symbolValues[symbolCount++] = (byte)value;
		if (distance == 0)
		{
			literalFrequencies[value]++;
		}
		else
		{
			literalFrequencies[257 + LengthCode(value + MinMatch)]++;
			distanceFrequencies[DistanceCode(distance)]++;
		}
	}

	private static int LengthCode(int length)
	{
		int code = 28;
		while (DeflateTables.LengthBase[code] > length)
		{
			code--;
		}
		return code;
	}

	private static int DistanceCode(int distance)
	{
		int code = 29;
		while (DeflateTables.DistBase[code] > distance)
		{
			code--;
		}
		return code;
	}

	/// <summary>
	/// Writes the symbols since blockStart as one block, in the shortest of the three forms.
	/// </summary>
	private void WriteBlock(bool final)
	{
		int end = prevAvailable ? strstart - 1 : strstart;
		int storedLength = end - blockStart;
		literalFrequencies[256]++;
		int extraBits = 0;
		for (int i = 0; i < 29; i++)
		{
			extraBits += literalFrequencies[257 + i] * DeflateTables.LengthExtra[i];
		}
		for (int i = 0; i < 30; i++)
		{
			extraBits += distanceFrequencies[i] * DeflateTables.DistExtra[i];
		}
		HuffmanEncoder literals = new HuffmanEncoder(literalFrequencies, 15);
		HuffmanEncoder distances = new HuffmanEncoder(distanceFrequencies, 15);
		int literalCount = 286;
		while (literals.Lengths[literalCount - 1] == 0)
		{
			literalCount--;
		}
		int distanceCount = 30;
		while (distances.Lengths[distanceCount - 1] == 0)
		{
			distanceCount--;
		}
		byte[] lengths = new byte[literalCount + distanceCount];
		Array.Copy(literals.Lengths, lengths, literalCount);
		Array.Copy(distances.Lengths, 0, lengths, literalCount, distanceCount);
		// The code lengths, run-length coded: 16 repeats the previous length 3-6 times, 17 and 18
		// give 3-10 and 11-138 zeros. Each run is kept as symbol | extra << 8.
		int[] runs = new int[lengths.Length];
		int runCount = 0;
		int[] runFrequencies = new int[19];
		for (int i = 0; i < lengths.Length; )
		{
			int length = lengths[i];
			int n = 1;
			while (n < 138 && i + n < lengths.Length && lengths[i + n] == length)
			{
				n++;
			}
			int symbol = length;
			int extra = 0;
			if (length == 0 && n >= 3)
			{
				symbol = n <= 10 ? 17 : 18;
				extra = n - (n <= 10 ? 3 : 11);
			}
			else if (length != 0 && n >= 3 && i > 0 && lengths[i - 1] == length)
			{
				n = Math.Min(n, 6);
				symbol = 16;
				extra = n - 3;
			}
			else
			{
				n = 1;
			}
			runs[runCount++] = symbol | extra << 8;
			runFrequencies[symbol]++;
			i += n;
		}
		HuffmanEncoder runCode = new HuffmanEncoder(runFrequencies, 7);
		int runCodeCount = 19;
		while (runCodeCount > 4 && runCode.Lengths[DeflateTables.CodeLengthOrder[runCodeCount - 1]] == 0)
		{
			runCodeCount--;
		}
		long dynamicBits = 3 + 14 + 3 * runCodeCount + runCode.Cost(runFrequencies) + 2 * runFrequencies[16] + 3 * runFrequencies[17] + 7 * runFrequencies[18]
			+ literals.Cost(literalFrequencies) + distances.Cost(distanceFrequencies) + extraBits;
		long fixedBits = 3 + HuffmanEncoder.FixedLiterals.Cost(literalFrequencies) + HuffmanEncoder.FixedDistances.Cost(distanceFrequencies) + extraBits;
		long storedBits = 3 + 7 + 32 + 8L * storedLength;
		if (level == 0 || storedBits <= Math.Min(fixedBits, dynamicBits))
		{
			pending.WriteBits(final ? 1 : 0, 3);
			pending.FlushBits();
			pending.WriteUInt16(storedLength);
			pending.WriteUInt16(~storedLength);
			pending.WriteBytes(window, blockStart, storedLength);
		}
		else if (fixedBits <= dynamicBits)
		{
			pending.WriteBits(final ? 3 : 2, 3);
			WriteSymbols(HuffmanEncoder.FixedLiterals, HuffmanEncoder.FixedDistances);
		}
		else
		{
			pending.WriteBits(final ? 5 : 4, 3);
			pending.WriteBits(literalCount - 257, 5);
			pending.WriteBits(distanceCount - 1, 5);
			pending.WriteBits(runCodeCount - 4, 4);
			for (int i = 0; i < runCodeCount; i++)
			{
				pending.WriteBits(runCode.Lengths[DeflateTables.CodeLengthOrder[i]], 3);
			}
			for (int i = 0; i < runCount; i++)
			{
				int symbol = runs[i] & 0xFF;
				runCode.Write(pending, symbol);
				if (symbol >= 16)
				{
					pending.WriteBits(runs[i] >> 8, symbol == 16 ? 2 : symbol == 17 ? 3 : 7);
				}
			}
			WriteSymbols(literals, distances);
		}
		blockStart = end;
		ClearBlock();
	}

	private void WriteSymbols(HuffmanEncoder literals, HuffmanEncoder distances)
	{
		for (int i = 0; i < symbolCount; i++)
		{
			int distance = symbolDistances[i];
			int value = symbolValues[i];
			if (distance == 0)
			{
				literals.Write(pending, value);
				continue;
			}
			int code = LengthCode(value + MinMatch);
			literals.Write(pending, 257 + code);
			pending.WriteBits(value + MinMatch - DeflateTables.LengthBase[code], DeflateTables.LengthExtra[code]);
			code = DistanceCode(distance);
			distances.Write(pending, code);
			pending.WriteBits(distance - DeflateTables.DistBase[code], DeflateTables.DistExtra[code]);
		}
		literals.Write(pending, 256);
	}

	private void ClearBlock()
	{
		symbolCount = 0;
		Array.Clear(literalFrequencies, 0, literalFrequencies.Length);
		Array.Clear(distanceFrequencies, 0, distanceFrequencies.Length);
	}
}
