/*
 * Fills byte arrays from the system cryptographic random generator and builds random strings by
 * picking characters from a looked-up set, using each byte modulo 62.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

internal sealed class RandomHelper
{
	public static byte[] GenerateRandomBytes(int length)
	{
		byte[] bytes = new byte[length];
		using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
		{
			rng.GetBytes(bytes);
		}
		return bytes;
	}

	public static string GenerateRandomString(int length)
	{
		StringBuilder stringBuilder = new StringBuilder();
		// A negative length asks for zero bytes and yields an empty string.
		byte[] randomBytes = GenerateRandomBytes(Math.Max(length, 0));
		for (int i = 0; i < length; i++)
		{
			stringBuilder.Append(StringLookup.ResolveString(674361790)[randomBytes[i] % 62]);
		}
		return stringBuilder.ToString();
	}
}
