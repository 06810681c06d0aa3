using System;
using System.Collections.Generic;
using System.Text;

using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;
using Matrix.Xmpp.Sasl.Processor.Facebook;
using Matrix.Crypt.Hash;

/// <summary>
/// Handles authentication against the facebook servers
/// </summary>
internal sealed class FacebookSaslProcessor : SaslProcessor
{
    private readonly string callId = DateTime.UtcNow.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// These getters return an empty string when the SASL properties are not FacebookProperties.
    /// </summary>
    internal string GetApiKey()
    {
        return this.GetFacebookProperties() != null ? this.GetFacebookProperties().ApiKey : String.Empty;
    }

    internal string GetApiSecret()
    {
        return this.GetFacebookProperties() != null ? this.GetFacebookProperties().ApiSecret : String.Empty;
    }

    internal string GetSessionKey()
    {
        return this.GetFacebookProperties() != null ? this.GetFacebookProperties().SessionKey : String.Empty;
    }

    internal string GetAccessToken()
    {
        return this.GetFacebookProperties() != null ? this.GetFacebookProperties().AccessToken : String.Empty;
    }

    internal FacebookProperties GetFacebookProperties()
    {
        return (this.GetSaslProperties() is FacebookProperties) ? (FacebookProperties)this.GetSaslProperties() : null;
    }

    public override void Init(XmppClient con)
    {
        // Stored because Parse sends the reply later through this client.
        SetXmppClient(con);
        con.Send(new Auth(SaslMechanism.XFacebookPlatform));
    }

    /// <summary>
    /// Example: "a=1&amp;b=x%20y" gives {a:"1", b:"x y"}. For a duplicate key the first value wins.
    /// Each part must contain '='.
    /// </summary>
    private static Dictionary<string, string> ParseChallenge(string challenge)
    {
        string[] param = challenge.Split(new char[] { '&' });

        Dictionary<string, string> dic = new Dictionary<string, string>();
        foreach (string s in param)
        {
            int pos = s.IndexOf('=');
            string key = s.Substring(0, pos);
            string val = s.Substring(pos + 1);
            val = Uri.UnescapeDataString(val);

            if (!dic.ContainsKey(key))
                dic.Add(key, val);
        }
        return dic;
    }


    /// <summary>
    /// Pairs are joined with no separator, e.g. api_key=K and call_id=C give "api_key=Kcall_id=C".
    /// The API secret is then appended and the MD5 hex digest is returned.
    /// </summary>
    private string ComputeSignature(Dictionary<string, string> dic)
    {
        Dictionary<string, string> unsigned = new Dictionary<string, string>();

        unsigned.Add("api_key", GetApiKey());
        unsigned.Add("call_id", callId);
        unsigned.Add("method", dic["method"]);

        unsigned.Add("nonce", dic["nonce"]);
        unsigned.Add("session_key", GetSessionKey());
        unsigned.Add("v", "1.0");
        string value = String.Empty;
        foreach (KeyValuePair<string, string> kp in unsigned)
        {
            value += kp.Key + "=" + kp.Value;
        }

        value += GetApiSecret();

        return global::Matrix.Util.Hash.Md5HashHex(value);
    }

    /// <summary>
    /// With an access token, the session key and signature are left out; otherwise both are sent.
    /// method and nonce come from the challenge, so a challenge missing either throws here.
    /// </summary>
    private string BuildResponse(Dictionary<string, string> dic)
    {
        string ret = string.Empty;
        ret += "method=" + Uri.EscapeDataString(dic["method"]);
        ret += "&api_key=" + Uri.EscapeDataString(GetApiKey());

        if (!String.IsNullOrEmpty(this.GetAccessToken()))
        {
            ret += "&access_token=" + Uri.EscapeDataString(GetAccessToken());
        }
        else
        {
            ret += "&session_key=" + Uri.EscapeDataString(GetSessionKey());
            ret += "&sig=" + Uri.EscapeDataString(ComputeSignature(dic));
        }
        ret += "&v=" + Uri.EscapeDataString("1.0");
        ret += "&call_id=" + Uri.EscapeDataString(callId);
        ret += "&nonce=" + Uri.EscapeDataString(dic["nonce"]);
        return ret;
    }

    public override void Parse(Challenge ch)
    {
        byte[] bytes = ch.Bytes;
        // The challenge body is a UTF-8 query string; the reply goes back base64-encoded.
        string s = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

        Dictionary<string, string> dic = ParseChallenge(s);
        string response = BuildResponse(dic);

        GetXmppClient().Send(new Response(ToB64String(response)));

    }
}
