using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

internal sealed class RandomHelper
{
	public static byte[] GenerateRandomBytes(int length)
	{
		byte[] array = new byte[length];
		using (RNGCryptoServiceProvider rNGCryptoServiceProvider = new RNGCryptoServiceProvider())
		{
			rNGCryptoServiceProvider.GetBytes(array);
		}
		return array;
	}

	public static string GenerateRandomString(int length)
	{
		StringBuilder stringBuilder = new StringBuilder();
		byte[] randomBytes = GenerateRandomBytes(Math.Max(length, 0));
		for (int i = 0; i < length; i++)
		{
			stringBuilder.Append(StringLookup.ResolveString(674361790)[randomBytes[i] % 62]);
		}
		return stringBuilder.ToString();
	}
}
