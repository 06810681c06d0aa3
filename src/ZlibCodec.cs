/*
 * Compresses or decompresses a whole byte array in one call by passing it to Compressor or
 * Decompressor and copying 4096-byte chunks into a MemoryStream until a call returns no bytes.
 */
using System.Linq;
using System.IO;

internal sealed class ZlibCodec
{
	public static byte[] Compress(byte[] data)
	{
		// Level -1 selects the default level 6, and false keeps the zlib header.
		Compressor compressor = new Compressor(-1, false);
		compressor.SetInput(data);
		compressor.SetFlushRequested();
		MemoryStream memoryStream = new MemoryStream();
		int count;
		do
		{
			byte[] buffer = new byte[4096];
			count = compressor.Deflate(buffer);
			if (count > 0)
			{
				memoryStream.Write(buffer, 0, count);
			}
		}
		while (count > 0);
		return memoryStream.ToArray();
	}

	public static byte[] Decompress(byte[] data)
	{
		Decompressor decompressor = new Decompressor();
		decompressor.SetInput(data, 0, data.Length);
		MemoryStream memoryStream = new MemoryStream();
		int count;
		do
		{
			byte[] buffer = new byte[4096];
			count = decompressor.Inflate(buffer);
			if (count > 0)
			{
				memoryStream.Write(buffer, 0, count);
			}
		}
		while (count > 0);
		return memoryStream.ToArray();
	}
}
