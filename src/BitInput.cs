using System;

/// <summary>
/// Compressed input of the inflater, read least significant bit first. Input that is not used
/// yet is kept (copied) until the next SetInput, so a stream may arrive in pieces of any size.
/// </summary>
internal sealed class BitInput
{
	private byte[] buffer = new byte[0];

	private int position;

	private int end;

	private uint bits;

	private int bitCount;

	private int markPosition;

	private uint markBits;

	private int markBitCount;

	/// <summary>
	/// Appends a copy of the given bytes to the input not read yet.
	/// </summary>
	public void SetInput(byte[] input, int offset, int count)
	{
		int left = end - position;
		byte[] target = left + count > buffer.Length ? new byte[Math.Max(left + count, 2 * buffer.Length)] : buffer;
		Array.Copy(buffer, position, target, 0, left);
		Array.Copy(input, offset, target, left, count);
		buffer = target;
		position = 0;
		end = left + count;
	}

	/// <summary>
	/// Peeks at the next n bits (n at most 16), first bit lowest; -1 if fewer are available.
	/// </summary>
	public int PeekBits(int n)
	{
		while (bitCount < n)
		{
			if (position == end)
			{
				return -1;
			}
			bits |= (uint)buffer[position++] << bitCount;
			bitCount += 8;
		}
		return (int)(bits & ((1u << n) - 1));
	}

	/// <summary>
	/// Drops n bits that a PeekBits call has made available.
	/// </summary>
	public void DropBits(int n)
	{
		bits >>= n;
		bitCount -= n;
	}

	/// <summary>
	/// Number of bits available.
	/// </summary>
	public int GetAvailableBits()
	{
		return bitCount + 8 * (end - position);
	}

	/// <summary>
	/// Drops the bits up to the next byte boundary.
	/// </summary>
	public void AlignToByte()
	{
		DropBits(bitCount & 7);
	}

	/// <summary>
	/// Remembers the read position, so that a unit that turns out to be incomplete can be read
	/// again once more input has come (see Restore).
	/// </summary>
	public void Mark()
	{
		markPosition = position;
		markBits = bits;
		markBitCount = bitCount;
	}

	/// <summary>
	/// Goes back to the position of the last Mark.
	/// </summary>
	public void Restore()
	{
		position = markPosition;
		bits = markBits;
		bitCount = markBitCount;
	}
}
