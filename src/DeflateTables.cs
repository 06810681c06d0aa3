/// <summary>
/// The fixed tables of the deflate format (RFC 1951, 3.2.5 and 3.2.7).
/// </summary>
internal static class DeflateTables
{
	/// <summary>Smallest length of length codes 257-285, indexed from 0.</summary>
	public static readonly int[] LengthBase = new int[29];

	/// <summary>Extra bits of length codes 257-285, indexed from 0.</summary>
	public static readonly int[] LengthExtra = new int[29];

	/// <summary>Smallest distance of distance codes 0-29.</summary>
	public static readonly int[] DistBase = new int[30];

	/// <summary>Extra bits of distance codes 0-29.</summary>
	public static readonly int[] DistExtra = new int[30];

	/// <summary>Order in which a dynamic block header sends the code length code lengths.</summary>
	public static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

	static DeflateTables()
	{
		// Lengths 3-10 have no extra bits, then each group of four codes has one bit more; the last
		// code stands for 258 alone.
		for (int i = 0, length = 3; i < 29; i++)
		{
			LengthExtra[i] = i < 8 ? 0 : (i - 4) >> 2;
			LengthBase[i] = length;
			length += 1 << LengthExtra[i];
		}
		LengthExtra[28] = 0;
		LengthBase[28] = 258;
		// Distances 1-4 have no extra bits, then each pair of codes has one bit more.
		for (int i = 0, distance = 1; i < 30; i++)
		{
			DistExtra[i] = i < 4 ? 0 : (i - 2) >> 1;
			DistBase[i] = distance;
			distance += 1 << DistExtra[i];
		}
	}
}
