using System;

/// <summary>
/// Thrown when compressed data is not a valid zlib/deflate stream.
/// </summary>
internal class HuffmanException : Exception
{
	public HuffmanException(string message)
		: base(message)
	{
	}
}
