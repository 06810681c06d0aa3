/*
 * Produces and checks ElGamal-style signatures using the modulus, generator and key pair from an
 * EntryQuad. A signature is stored as two fixed-width numbers placed side by side.
 */
using System;
using System.Text;
using System.Linq;

internal sealed class ModularSigner
{
	public static BigNumber PositiveModulo(BigNumber value, BigNumber modulus)
	{
		BigNumber result = value % modulus;
		if (result < (BigNumber)0)
		{
			result += modulus;
		}
		return result;
	}

	public static byte[] Sign(byte[] data, EntryQuad key)
	{
		BigNumber modulusMinusOne = key.Modulus - (BigNumber)1;
		BigNumber nonce;
		// The nonce is drawn again until it is coprime with modulus minus one, because only then
		// does it have an inverse for ModInverse.
		do
		{
			nonce = GenerateNonce(key.Modulus.BitCount() - 1);
		}
		while (nonce.Gcd(modulusMinusOne) != (BigNumber)1);
		BigNumber first = key.Generator.ModPow(nonce, key.Modulus);
		BigNumber second = PositiveModulo(PositiveModulo(nonce.ModInverse(modulusMinusOne) * (new BigNumber(data) - key.PrivateKey * first), modulusMinusOne), modulusMinusOne);
		byte[] firstBytes = first.GetBytes();
		byte[] secondBytes = second.GetBytes();
		// Each half is as wide as the modulus in bytes, with values right-aligned: a 1024-bit
		// modulus gives 128 bytes per half, 256 in all.
		int length = (key.Modulus.BitCount() + 7) / 8 * 2;
		byte[] signature = new byte[length];
		Array.Copy(firstBytes, 0, signature, length / 2 - firstBytes.Length, firstBytes.Length);
		Array.Copy(secondBytes, 0, signature, length - secondBytes.Length, secondBytes.Length);
		return signature;
	}

	private static BigNumber GenerateNonce(int bits)
	{
		byte[] nonceBytes = RandomHelper.GenerateRandomBytes((bits + 7) / 8 + 1);
		nonceBytes[0] = 0;
		// For 1023 bits, 129 bytes are drawn; byte zero is cleared, the excess is 128 * 8 - 1023 =
		// 1, and the next byte is masked with 0x7F.
		int excess = (nonceBytes.Length - 1) * 8 - bits;
		if (nonceBytes.Length > 1)
		{
			nonceBytes[1] &= (byte)(0xFF >> excess);
		}
		return new BigNumber(nonceBytes);
	}

	public static bool VerifySignature(byte[] data, byte[] signature, EntryQuad key)
	{
		int half = signature.Length / 2;
		byte[] firstBytes = new byte[half];
		Array.Copy(signature, 0, firstBytes, 0, firstBytes.Length);
		byte[] secondBytes = new byte[half];
		Array.Copy(signature, half, secondBytes, 0, secondBytes.Length);
		BigNumber first = new BigNumber(firstBytes);
		BigNumber second = new BigNumber(secondBytes);
		// The first half must lie between 1 and modulus minus one before the equation is checked.
		if (first < (BigNumber)1 || first > key.Modulus - (BigNumber)1)
		{
			return false;
		}
		BigNumber left = PositiveModulo(key.PublicKey.ModPow(first, key.Modulus) * first.ModPow(second, key.Modulus), key.Modulus);
		BigNumber right = key.Generator.ModPow(new BigNumber(data), key.Modulus);
		return left == right;
	}
}
