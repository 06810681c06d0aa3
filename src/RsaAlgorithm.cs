using System;

/// <summary>
/// An RSA public key that verifies signatures.
/// </summary>
internal abstract class RsaAlgorithm : IDisposable
{
    public abstract void FromXmlString(string xml);

    /// <summary>
    /// True when signature is a PKCS #1 SHA-1 signature of data under the key.
    /// </summary>
    public abstract bool vmethod_5(byte[] data, byte[] signature);

    public abstract void Dispose();
}
