/*
 * Wraps the .NET hash classes. Text is encoded as UTF-8, each algorithm object is created and
 * disposed within one call, and the hex variants pass the digest through HexToString.
 * GetHashAlgorithm is the only member that returns an algorithm object still undisposed.
 */
using System.Security.Cryptography;
using System.Text;
using Matrix.Crypt.Hash;

namespace Matrix.Util
{
    /// <summary>
    /// Hash helpers over UTF-8 text and bytes; hex output is lower case.
    /// </summary>
    public static class Hash
    {
        public static byte[] Sha1HashBytes(byte[] data)
        {
            using (var sha1 = SHA1.Create())
                return sha1.ComputeHash(data);
        }

        public static string Sha1HashHex(string text)
        {
            return HexToString(Sha1HashBytes(Encoding.UTF8.GetBytes(text)));
        }

        public static byte[] Md5HashBytes(byte[] data)
        {
            using (var md5 = MD5.Create())
                return md5.ComputeHash(data);
        }

        public static string Md5HashHex(string text)
        {
            return HexToString(Md5HashBytes(Encoding.UTF8.GetBytes(text)));
        }

        public static string Sha256HashHex(string text)
        {
            using (var sha256 = SHA256.Create())
                return HexToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        public static string HMACSHA256HashHex(string key, string message)
        {
            // The key here is UTF-8 text, while HMAC below takes raw key bytes and uses SHA-1.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
                return HexToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
        }

        /// <summary>
        /// HMAC-SHA-1 of the UTF-8 message.
        /// </summary>
        public static byte[] HMAC(byte[] key, string message)
        {
            using (var hmac = new HMACSHA1(key))
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(message));
        }

        public static string HexToString(byte[] bytes)
        {
            // Two hex digits per byte, so {0x0A, 0xFF} gives "0aff"; an empty array gives an empty
            // string.
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public static HashAlgorithm GetHashAlgorithm(HashAlgorithms algorithm)
        {
            // Any value not listed, SHA-1 included, falls through to SHA-1. The caller owns the
            // returned object and is the one to dispose it.
            switch (algorithm)
            {
                case HashAlgorithms.Sha256:
                    return SHA256.Create();
                case HashAlgorithms.Sha384:
                    return SHA384.Create();
                case HashAlgorithms.Sha512:
                    return SHA512.Create();
                case HashAlgorithms.Md5:
                    return MD5.Create();
                default:
                    return SHA1.Create();
            }
        }
    }
}
