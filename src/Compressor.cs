/*
 * Drives a deflate engine and, unless noHeader is set, frames its output in zlib form: a two-byte
 * header, an optional dictionary checksum and a final checksum trailer. All of these go into a
 * shared PendingBuffer that DeflateBlock drains into the caller's array. State is a bit set: 1
 * marks a preset dictionary, 4 a flush request, 8 a finish request and 16 a written header; 30
 * means the trailer is done.
 */
using System;

internal sealed class Compressor
{
	private int level;

	private bool noZlibHeaderOrFooter;

	private int state;

	private long totalOutput;

	private PendingBuffer pending;

	private DeflaterEngine engine;

	public Compressor(int compressionLevel, bool noHeader)
	{
		if (compressionLevel == -1)
		{
			compressionLevel = 6;
		}
		else if (compressionLevel < 0 || compressionLevel > 9)
		{
			throw new ArgumentOutOfRangeException(StringLookup.ResolveString(674357002));
		}
		pending = new PendingBuffer(65536);
		engine = new DeflaterEngine(pending);
		noZlibHeaderOrFooter = noHeader;
		SetStrategy(DeflateStrategy.Default);
		SetLevel(compressionLevel);
		Reset();
	}

	public void Reset()
	{
		// Raw mode starts at 16, so DeflateBlock skips the header step.
		state = (noZlibHeaderOrFooter ? 16 : 0);
		totalOutput = 0L;
		pending.Reset();
		engine.Reset();
	}

	public int GetChecksum()
	{
		return engine.GetChecksum();
	}

	public int GetTotalIn()
	{
		return engine.GetTotalIn();
	}

	public long GetTotalOut()
	{
		return totalOutput;
	}

	public void SetFlushRequested()
	{
		state |= 4;
	}

	public void SetFinishRequested()
	{
		state |= 12;
	}

	public bool IsFinished()
	{
		if (state == 30)
		{
			return pending.IsEmpty();
		}
		return false;
	}

	public bool NeedsInput()
	{
		return engine.NeedsInput();
	}

	public void SetInput(byte[] input)
	{
		SetInputRange(input, 0, input.Length);
	}

	public void SetInputRange(byte[] input, int offset, int count)
	{
		if ((state & 8) != 0)
		{
			throw new InvalidOperationException(StringLookup.ResolveString(674356999));
		}
		engine.SetInput(input, offset, count);
	}

	public void SetLevel(int compressionLevel)
	{
		if (compressionLevel == -1)
		{
			compressionLevel = 6;
		}
		else if (compressionLevel < 0 || compressionLevel > 9)
		{
			throw new ArgumentOutOfRangeException(StringLookup.ResolveString(674357025));
		}
		if (level != compressionLevel)
		{
			level = compressionLevel;
			engine.SetLevel(compressionLevel);
		}
	}

	public int GetLevel()
	{
		return level;
	}

	public void SetStrategy(DeflateStrategy strategy)
	{
		engine.SetStrategy(strategy);
	}

	public int Deflate(byte[] output)
	{
		return DeflateBlock(output, 0, output.Length);
	}

	public int DeflateBlock(byte[] output, int offset, int length)
	{
		int header;
		int levelFlags;
		int count;
		int neededBits;
		int originalLength = length;
		if (state == 127)
		{
			throw new InvalidOperationException(StringLookup.ResolveString(674356958));
		}
		if (state < 16)
		{
			header = 30720;
			// Maps the level to two header bits: level 6 gives (5 >> 1) = 2, while level 0 gives
			// -1 and is clamped to 3.
			levelFlags = (level - 1 >> 1);
			if (levelFlags < 0 || levelFlags > 3)
			{
				levelFlags = 3;
			}
			header |= levelFlags << 6;
			if ((state & 1) != 0)
			{
				header |= 32;
			}
			// Rounds the header up to a multiple of 31: for level 6, 30848 % 31 is 3, so 28 is
			// added, giving 30876.
			header += 31 - header % 31;
			pending.WriteUInt16BigEndian(header);
			if ((state & 1) != 0)
			{
				int checksum = engine.GetChecksum();
				engine.ResetChecksum();
				pending.WriteUInt16BigEndian(checksum >> 16);
				pending.WriteUInt16BigEndian(checksum & 0xFFFF);
			}
			// Keeps any flush or finish request, marks the header as written and clears the
			// dictionary bit.
			state = 16 | (state & 0xC);
		}
		while (true)
		{
			count = pending.ReadBytes(output, offset, length);
			offset += count;
			totalOutput += count;
			length -= count;
			if (length == 0 || state == 30)
			{
				break;
			}
			// A true result loops back to drain more pending output; on false, the state decides
			// the next step.
			if (engine.Deflate((state & 4) != 0, (state & 8) != 0))
			{
				continue;
			}
			if (state == 16)
			{
				return originalLength - length;
			}
			if (state == 20)
			{
				if (level != 0)
				{
					// Pads with 10-bit codes until at least eight bits past a byte boundary are
					// queued: with 3 bits held, the count starts at 8 + 5 = 13, so two codes are
					// written.
					for (neededBits = 8 + (-pending.GetBitCount() & 7); neededBits > 0; neededBits -= 10)
					{
						pending.WriteBits(2, 10);
					}
				}
				state = 16;
			}
			else if (state == 28)
			{
				// Finishing pushes out any partial byte, so the checksum starts on a byte
				// boundary.
				pending.FlushBits();
				if (!noZlibHeaderOrFooter)
				{
					int checksum = engine.GetChecksum();
					pending.WriteUInt16BigEndian(checksum >> 16);
					pending.WriteUInt16BigEndian(checksum & 0xFFFF);
				}
				state = 30;
			}
		}
		return originalLength - length;
	}

	public void SetDictionary(byte[] dictionary)
	{
		SetDictionaryRange(dictionary, 0, dictionary.Length);
	}

	public void SetDictionaryRange(byte[] dictionary, int offset, int length)
	{
		// A dictionary can only be set on a fresh zlib stream before any output; raw streams start
		// at 16 and are always refused.
		if (state != 0)
		{
			throw new InvalidOperationException();
		}
		state = 1;
		engine.SetDictionary(dictionary, offset, length);
	}
}
