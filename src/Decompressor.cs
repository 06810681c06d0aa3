using System;

/// <summary>
/// Zlib inflater (RFC 1950 and 1951): header, stored, fixed and dynamic Huffman blocks and the
/// Adler-32 check. Input may come in pieces; whatever part of it cannot be decoded yet stays
/// buffered for the next SetInput.
/// </summary>
internal sealed class Decompressor
{
	private enum Mode
	{
		Header,
		BlockHeader,
		Stored,
		Codes,
		Checksum,
		Done
	}

	// Decoded bytes wait in this ring until Inflate hands them out; it always keeps the last 32 KB
	// that matches may copy from.
	private const int WindowSize = 65536;

	private readonly byte[] window = new byte[WindowSize];

	private int windowEnd;

	private int unread;

	private int history;

	private readonly BitInput input = new BitInput();

	private readonly Adler32 adler = new Adler32();

	private Mode mode;

	private bool lastBlock;

	private int storedLeft;

	private HuffmanTree literalTree;

	private HuffmanTree distanceTree;

	public void SetInput(byte[] buffer, int offset, int count)
	{
		input.SetInput(buffer, offset, count);
	}

	/// <summary>
	/// Fills output with inflated bytes and returns how many; 0 when no more output comes from
	/// the input given so far (or the stream has ended).
	/// </summary>
	public int Inflate(byte[] output)
	{
		int written = 0;
		while (true)
		{
			while (unread > 0 && written < output.Length)
			{
				int start = (windowEnd - unread) & (WindowSize - 1);
				int n = Math.Min(Math.Min(unread, output.Length - written), WindowSize - start);
				Array.Copy(window, start, output, written, n);
				adler.Update(window, start, n);
				written += n;
				unread -= n;
			}
			if (written == output.Length)
			{
				return written;
			}
			bool progress = false;
			// Each step adds at most one match (258 bytes) to the window.
			while (unread <= WindowSize - 258 && Step())
			{
				progress = true;
			}
			if (!progress)
			{
				return written;
			}
		}
	}

	/// <summary>
	/// Decodes one unit (header, symbol, stored byte, ...); false if the input is too short for it,
	/// in which case nothing is consumed.
	/// </summary>
	private bool Step()
	{
		switch (mode)
		{
			case Mode.Header:
			{
				int header = input.PeekBits(16);
				if (header < 0)
				{
					return false;
				}
				input.DropBits(16);
				int cmf = header & 0xFF;
				int flg = header >> 8;
				if ((cmf & 0x0F) != 8 || (cmf << 8 | flg) % 31 != 0)
				{
					throw new HuffmanException("Not a zlib stream");
				}
				if ((flg & 0x20) != 0)
				{
					throw new HuffmanException("Preset dictionary not supported");
				}
				mode = Mode.BlockHeader;
				return true;
			}
			case Mode.BlockHeader:
			{
				input.Mark();
				int header = Read(3);
				if (header < 0)
				{
					return false;
				}
				lastBlock = (header & 1) != 0;
				switch (header >> 1)
				{
					case 0:
					{
						input.AlignToByte();
						int length = Read(16);
						int complement = Read(16);
						if ((length | complement) < 0)
						{
							input.Restore();
							return false;
						}
						if (length != (complement ^ 0xFFFF))
						{
							throw new HuffmanException("Bad stored block length");
						}
						storedLeft = length;
						mode = Mode.Stored;
						return true;
					}
					case 1:
						literalTree = HuffmanTree.FixedLiteralTree;
						distanceTree = HuffmanTree.FixedDistanceTree;
						mode = Mode.Codes;
						return true;
					case 2:
						if (!ReadDynamicTrees())
						{
							input.Restore();
							return false;
						}
						mode = Mode.Codes;
						return true;
					default:
						throw new HuffmanException("Bad block type");
				}
			}
			case Mode.Stored:
			{
				if (storedLeft == 0)
				{
					mode = lastBlock ? Mode.Checksum : Mode.BlockHeader;
					return true;
				}
				int value = Read(8);
				if (value < 0)
				{
					return false;
				}
				Put(value);
				storedLeft--;
				return true;
			}
			case Mode.Codes:
			{
				input.Mark();
				int symbol = literalTree.ReadSymbol(input);
				if (symbol < 0)
				{
					return false;
				}
				if (symbol < 256)
				{
					Put(symbol);
					return true;
				}
				if (symbol == 256)
				{
					mode = lastBlock ? Mode.Checksum : Mode.BlockHeader;
					return true;
				}
				symbol -= 257;
				if (symbol >= 29 || distanceTree == null)
				{
					throw new HuffmanException("Bad length code");
				}
				int extra;
				int distance;
				if ((extra = Read(DeflateTables.LengthExtra[symbol])) < 0 || (distance = distanceTree.ReadSymbol(input)) < 0)
				{
					input.Restore();
					return false;
				}
				int length = DeflateTables.LengthBase[symbol] + extra;
				if (distance >= 30)
				{
					throw new HuffmanException("Bad distance code");
				}
				if ((extra = Read(DeflateTables.DistExtra[distance])) < 0)
				{
					input.Restore();
					return false;
				}
				distance = DeflateTables.DistBase[distance] + extra;
				if (distance > history)
				{
					throw new HuffmanException("Distance too far back");
				}
				while (length-- > 0)
				{
					Put(window[(windowEnd - distance) & (WindowSize - 1)]);
				}
				return true;
			}
			case Mode.Checksum:
			{
				// The check covers every byte, so it waits until all have been handed out.
				if (unread > 0)
				{
					return false;
				}
				input.Mark();
				input.AlignToByte();
				int checksum = 0;
				for (int i = 0; i < 4; i++)
				{
					int value = Read(8);
					if (value < 0)
					{
						input.Restore();
						return false;
					}
					checksum = checksum << 8 | value;
				}
				if (checksum != adler.Value)
				{
					throw new HuffmanException("Adler-32 mismatch");
				}
				mode = Mode.Done;
				return true;
			}
			default:
				return false;
		}
	}

	/// <summary>
	/// Reads the code trees of a dynamic block (RFC 1951, 3.2.7); false if the input is too short.
	/// </summary>
	private bool ReadDynamicTrees()
	{
		int literals = Read(5);
		int distances = Read(5);
		int codeLengthCodes = Read(4);
		if ((literals | distances | codeLengthCodes) < 0)
		{
			return false;
		}
		literals += 257;
		distances += 1;
		codeLengthCodes += 4;
		if (literals > 286 || distances > 30)
		{
			throw new HuffmanException("Bad dynamic block header");
		}
		byte[] lengths = new byte[19];
		for (int i = 0; i < codeLengthCodes; i++)
		{
			int value = Read(3);
			if (value < 0)
			{
				return false;
			}
			lengths[DeflateTables.CodeLengthOrder[i]] = (byte)value;
		}
		HuffmanTree codeLengthTree = BuildTree(lengths, 0, 19, false);
		lengths = new byte[literals + distances];
		int n = 0;
		while (n < lengths.Length)
		{
			int symbol = codeLengthTree.ReadSymbol(input);
			if (symbol < 0)
			{
				return false;
			}
			if (symbol < 16)
			{
				lengths[n++] = (byte)symbol;
				continue;
			}
			// 16 repeats the previous length 3-6 times, 17 and 18 give 3-10 and 11-138 zeros.
			int repeat = Read(symbol == 16 ? 2 : symbol == 17 ? 3 : 7);
			if (repeat < 0)
			{
				return false;
			}
			repeat += symbol == 18 ? 11 : 3;
			if (symbol == 16 && n == 0 || n + repeat > lengths.Length)
			{
				throw new HuffmanException("Bad code lengths");
			}
			byte value = symbol == 16 ? lengths[n - 1] : (byte)0;
			while (repeat-- > 0)
			{
				lengths[n++] = value;
			}
		}
		literalTree = BuildTree(lengths, 0, literals, false);
		distanceTree = BuildTree(lengths, literals, distances, true);
		return true;
	}

	/// <summary>
	/// Builds a decode tree from part of a code length list. The code must be complete; a distance
	/// code may also be empty (null: a block of literals only) or one code of one bit.
	/// </summary>
	private static HuffmanTree BuildTree(byte[] allLengths, int offset, int count, bool distances)
	{
		byte[] lengths = new byte[count];
		Array.Copy(allLengths, offset, lengths, 0, count);
		int space = 0;
		int used = 0;
		foreach (byte length in lengths)
		{
			if (length != 0)
			{
				space += 32768 >> length;
				used++;
			}
		}
		if (distances && used == 0)
		{
			return null;
		}
		if (space != 32768 && !(distances && used == 1 && space == 16384))
		{
			throw new HuffmanException("Bad Huffman code");
		}
		return new HuffmanTree(lengths);
	}

	private int Read(int n)
	{
		int value = input.PeekBits(n);
		if (value >= 0)
		{
			input.DropBits(n);
		}
		return value;
	}

	private void Put(int value)
	{
		window[windowEnd] = (byte)value;
		windowEnd = (windowEnd + 1) & (WindowSize - 1);
		unread++;
		if (history < 32768)
		{
			history++;
		}
	}
}
