/*
 * Queues compressor output in a fixed array between start and end indices. A bit accumulator packs
 * values least significant bit first and moves them into the array 16 bits at a time. ReadBytes or
 * ToArray drains the bytes, and the queue resets to empty once it has been fully read.
 */
using System;

internal class PendingBuffer
{
	private byte[] buffer;

	private int start;

	private int end;

	private uint bits;

	private int bitCount;

	public PendingBuffer(int bufferSize)
	{
		buffer = new byte[bufferSize];
	}

	public void Reset()
	{
		start = end = bitCount = 0;
	}

	public void WriteByte(int value)
	{
		buffer[end++] = (byte)value;
	}

	public void WriteUInt16(int value)
	{
		buffer[end++] = (byte)value;
		buffer[end++] = (byte)(value >> 8);
	}

	public void WriteInt32(int value)
	{
		buffer[end++] = (byte)value;
		buffer[end++] = (byte)(value >> 8);
		buffer[end++] = (byte)(value >> 16);
		buffer[end++] = (byte)(value >> 24);
	}

	public void WriteBytes(byte[] data, int offset, int length)
	{
		Array.Copy(data, offset, buffer, end, length);
		end += length;
	}

	public int GetBitCount()
	{
		return bitCount;
	}

	public void FlushBits()
	{
		if (bitCount > 0)
		{
			buffer[end++] = (byte)bits;
			if (bitCount > 8)
			{
				buffer[end++] = (byte)(bits >> 8);
			}
		}
		bits = 0u;
		bitCount = 0;
	}

	public void WriteBits(int value, int count)
	{
		// The value must fit in count bits; with 12 bits held, adding 10 makes 22, so 16 bits are
		// written out and 6 stay held.
		bits |= (uint)(value << bitCount);
		bitCount += count;
		if (bitCount >= 16)
		{
			buffer[end++] = (byte)bits;
			buffer[end++] = (byte)(bits >> 8);
			bits >>= 16;
			bitCount -= 16;
		}
	}

	public void WriteUInt16BigEndian(int value)
	{
		buffer[end++] = (byte)(value >> 8);
		buffer[end++] = (byte)value;
	}

	public bool IsEmpty()
	{
		return end == 0;
	}

	public int ReadBytes(byte[] output, int offset, int length)
	{
		// At most one whole byte moves out of the accumulator before the copy, so fewer than 8
		// bits may still be held afterwards.
		if (bitCount >= 8)
		{
			buffer[end++] = (byte)bits;
			bits >>= 8;
			bitCount -= 8;
		}
		if (length > end - start)
		{
			length = end - start;
			Array.Copy(buffer, start, output, offset, length);
			start = 0;
			end = 0;
		}
		else
		{
			Array.Copy(buffer, start, output, offset, length);
			start += length;
		}
		return length;
	}

	public byte[] ToArray()
	{
		byte[] array = new byte[end - start];
		Array.Copy(buffer, start, array, 0, array.Length);
		start = 0;
		end = 0;
		return array;
	}
}
