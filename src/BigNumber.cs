/*
 * Wraps BigInteger for unsigned big-endian bytes, with modular arithmetic on top. Bytes come in
 * through the public constructor, which reverses them into the little-endian order BigInteger
 * reads. They go out through GetBytes, which reverses them back. Every operator and helper returns
 * a new value, so an instance never changes.
 */
using System.Numerics;

/// <summary>
/// An arbitrary-precision integer read from big-endian unsigned bytes.
/// </summary>
internal struct BigNumber
{
    private readonly BigInteger value;

    private BigNumber(BigInteger value)
    {
        this.value = value;
    }

    /// <summary>
    /// The extra top byte stays zero, so BigInteger reads the value as non-negative: {0x80} becomes
    /// {0x80, 0x00}, which is 128 and not -128. An empty array gives zero.
    /// </summary>
    public BigNumber(byte[] bigEndian)
    {
        byte[] littleEndian = new byte[bigEndian.Length + 1];
        for (int i = 0; i < bigEndian.Length; i++)
            littleEndian[i] = bigEndian[bigEndian.Length - 1 - i];
        value = new BigInteger(littleEndian);
    }

    public BigNumber Gcd(BigNumber other)
    {
        return new BigNumber(BigInteger.GreatestCommonDivisor(value, other.value));
    }

    public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
    {
        return new BigNumber(BigInteger.ModPow(value, exponent.value, modulus.value));
    }

    /// <summary>
    /// The inverse of this number modulo modulus, by the extended Euclidean algorithm.
    /// </summary>
    public BigNumber ModInverse(BigNumber modulus)
    {
        // r1 starts as value reduced into the range 0 to modulus minus 1, so a negative value
        // works too.
        BigInteger r0 = modulus.value, r1 = ((value % r0) + r0) % r0, t0 = 0, t1 = 1;
        while (r1 != 0)
        {
            BigInteger q = r0 / r1;
            BigInteger r = r0 - q * r1;
            r0 = r1;
            r1 = r;
            BigInteger t = t0 - q * t1;
            t0 = t1;
            t1 = t;
        }
        // Traced for 3 modulo 7: the loop ends with t0 = -2, which this line maps to 5, and 3 × 5
        // = 15 ≡ 1. The result is an inverse only when value and modulus share no factor.
        return new BigNumber(((t0 % modulus.value) + modulus.value) % modulus.value);
    }

    public int BitCount()
    {
        int bits = 0;
        // Counts shifts until the value reaches zero, so 5 (binary 101) gives 3; zero and negative
        // values give 0.
        for (BigInteger rest = value; rest > 0; rest >>= 1)
            bits++;
        return bits;
    }

    /// <summary>
    /// The number as big-endian unsigned bytes, without leading zeros.
    /// </summary>
    public byte[] GetBytes()
    {
        byte[] littleEndian = value.ToByteArray();
        int length = littleEndian.Length;
        // ToByteArray may end with a zero sign byte: 128 comes out as {0x80, 0x00} and is trimmed
        // to {0x80}. At least one byte stays, so zero gives {0x00}.
        while (length > 1 && littleEndian[length - 1] == 0)
            length--;
        byte[] bigEndian = new byte[length];
        for (int i = 0; i < length; i++)
            bigEndian[i] = littleEndian[length - 1 - i];
        return bigEndian;
    }

    public static explicit operator BigNumber(int value) { return new BigNumber(value); }
    public static BigNumber operator %(BigNumber a, BigNumber b) { return new BigNumber(a.value % b.value); }
    public static BigNumber operator +(BigNumber a, BigNumber b) { return new BigNumber(a.value + b.value); }
    public static BigNumber operator -(BigNumber a, BigNumber b) { return new BigNumber(a.value - b.value); }
    public static BigNumber operator *(BigNumber a, BigNumber b) { return new BigNumber(a.value * b.value); }
    public static bool operator <(BigNumber a, BigNumber b) { return a.value < b.value; }
    public static bool operator >(BigNumber a, BigNumber b) { return a.value > b.value; }
    public static bool operator ==(BigNumber a, BigNumber b) { return a.value == b.value; }
    public static bool operator !=(BigNumber a, BigNumber b) { return a.value != b.value; }
    public override bool Equals(object obj) { return obj is BigNumber && ((BigNumber)obj).value == value; }
    public override int GetHashCode() { return value.GetHashCode(); }
}
