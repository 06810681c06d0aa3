/*
 * Lists hash algorithms; each carries a Name attribute with its lowercase text form, and Unknown
 * is zero.
 */
using Matrix.Attributes;

namespace Matrix.Crypt.Hash
{
	public enum HashAlgorithms
	{
		[Name("unknown")]
		Unknown = 0,
		[Name("sha-1")]
		Sha1 = 1,
		[Name("sha-256")]
		Sha256 = 2,
		[Name("sha-384")]
		Sha384 = 3,
		[Name("sha-512")]
		Sha512 = 4,
		[Name("md5")]
		Md5 = 5
	}
}
