/*
 * Verifies SHA-1 RSA signatures through one RSACryptoServiceProvider. FromXmlString must load the
 * key before vmethod_5 is called, because a fresh provider otherwise works with a newly generated
 * key of its own. Dispose releases the provider.
 */
using System.Security.Cryptography;

/// <summary>
/// RsaAlgorithm over the framework's RSA provider.
/// </summary>
internal sealed class RsaCryptoProvider : RsaAlgorithm
{
    private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

    public override void FromXmlString(string xml)
    {
        rsa.FromXmlString(xml);
    }

    public override bool vmethod_5(byte[] data, byte[] signature)
    {
        return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA1"), signature);
    }

    public override void Dispose()
    {
        rsa.Dispose();
    }
}
