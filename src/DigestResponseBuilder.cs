using System.Linq;
using System.Text;
using Matrix.Util;
using Matrix.Xmpp.Sasl.Processor;

/// <summary>
/// Builds the DIGEST-MD5 response (RFC 2831) to a challenge from the processor's user name,
/// password and server.
/// </summary>
internal sealed class DigestResponseBuilder
{
	private readonly DigestChallenge challenge;
	private readonly SaslProcessor processor;

	public DigestResponseBuilder(DigestChallenge challenge, SaslProcessor processor)
	{
		this.challenge = challenge;
		this.processor = processor;
	}

	public string BuildResponse()
	{
		string realm = challenge.Get("realm") ?? processor.Server;
		string nonce = challenge.Get("nonce");
		string cnonce = Hash.HexToString(RandomHelper.GenerateRandomBytes(16));
		string digestUri = "xmpp/" + processor.Server;
		const string nc = "00000001";

		// With charset=utf-8 the secret is ISO 8859-1 when all its characters fit in it, else UTF-8 (RFC 2831 2.1.2.1).
		string text = processor.Username + ":" + realm + ":" + processor.Password;
		byte[] secret = Hash.Md5HashBytes((text.All(c => c <= '\u00FF') ? Encoding.GetEncoding(28591) : Encoding.UTF8).GetBytes(text));
		byte[] tail = Encoding.UTF8.GetBytes(":" + nonce + ":" + cnonce);
		byte[] a1 = new byte[secret.Length + tail.Length];
		secret.CopyTo(a1, 0);
		tail.CopyTo(a1, secret.Length);
		string ha1 = Hash.HexToString(Hash.Md5HashBytes(a1));
		string ha2 = Hash.HexToString(Hash.Md5HashBytes(Encoding.UTF8.GetBytes("AUTHENTICATE:" + digestUri)));
		string response = Hash.HexToString(Hash.Md5HashBytes(Encoding.UTF8.GetBytes(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + ha2)));

		return "username=\"" + processor.Username + "\",realm=\"" + realm + "\",nonce=\"" + nonce + "\",cnonce=\"" + cnonce +
			"\",nc=" + nc + ",qop=auth,digest-uri=\"" + digestUri + "\",response=" + response + ",charset=utf-8";
	}
}
