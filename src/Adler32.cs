/// <summary>
/// Adler-32 checksum (RFC 1950) of the uncompressed data of a zlib stream.
/// </summary>
internal sealed class Adler32
{
	private const uint Base = 65521;

	private uint a = 1;

	private uint b;

	public int Value
	{
		get { return (int)(b << 16 | a); }
	}

	public void Reset()
	{
		a = 1;
		b = 0;
	}

	public void Update(byte[] buffer, int offset, int count)
	{
		while (count > 0)
		{
			// 5552 bytes is the most that can be summed before b could pass 2^32.
			int n = count < 5552 ? count : 5552;
			count -= n;
			while (n-- > 0)
			{
				a += buffer[offset++];
				b += a;
			}
			a %= Base;
			b %= Base;
		}
	}
}
