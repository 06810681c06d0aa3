using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// A DIGEST-MD5 challenge (RFC 2831): comma-separated key=value pairs, values optionally quoted.
/// </summary>
internal sealed class DigestChallenge
{
	private static readonly Regex Pair = new Regex("([\\w-]+)\\s*=\\s*(?:\"((?:[^\"\\\\]|\\\\.)*)\"|([^,]*))");

	private readonly Dictionary<string, string> values = new Dictionary<string, string>();

	public DigestChallenge(string message)
	{
		foreach (Match match in Pair.Matches(message))
		{
			string value = match.Groups[2].Success ? Regex.Unescape(match.Groups[2].Value) : match.Groups[3].Value.Trim();
			values[match.Groups[1].Value.ToLowerInvariant()] = value;
		}
	}

	public string Get(string key)
	{
		string value;
		return values.TryGetValue(key, out value) ? value : null;
	}

	/// <summary>
	/// The server's rspauth, or null when the challenge carries none.
	/// </summary>
	public string GetResponseAuth()
	{
		return Get("rspauth");
	}
}
