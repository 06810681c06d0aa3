using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

using Matrix;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Sasl.Processor;

/// <summary>
/// This class handles the Windows Live authentication.
/// </summary>
internal sealed class RestTokenProcessor : SaslProcessor
{
    /// <summary>
    /// Filled by Parse(Stream) from the token server's reply.
    /// </summary>
    private string nonce;
    private string tsExpire;
    private string sslCert;
    private string token;

    /*
     * Computes the login name of the user
     */
    private string GetLiveUsername()
    {
        // Login name is the username, a fixed separator, then the XMPP domain.
        return GetXmppClient().Username + StringLookup.ResolveString(674349360) + GetXmppClient().XmppDomain;
    }

    public override void Init(XmppClient con)
    {
        SetXmppClient(con);
        // Nothing is sent until the HTTP exchange finishes; Auth goes out from the response
        // callback.
        Acquire();
    }

    public override void Parse(Challenge ch)
    {
    }

    private void SendAuth()
    {
        GetXmppClient().Send(new Auth(SaslMechanism.XWindowsLive, sslCert));
    }

    /*
     * Acquires some tokens from the wlive server.
     */
    private void Acquire()
    {
        var request = (HttpWebRequest)WebRequest.Create("https://talk.live.com/Generate.aspx");
        request.Method = "POST";
        request.ContentType = "text/xml";
        // The request travels as async state so both callbacks can end it.
        request.BeginGetRequestStream(new AsyncCallback(Requested), request);
    }

    private void Requested(IAsyncResult r)
    {
        var request = (WebRequest)r.AsyncState;
        System.IO.Stream response;
        try
        {
            response = request.EndGetRequestStream(r);
        }
        catch (WebException)
        {
            // The token server cannot be reached: the login ends as a failed token request does.
            GetXmppClient().Close();
            return;
        }

        // Starts null; += on null yields just the appended text.
        string content = null;

        content += StringLookup.ResolveString(674338952) + this.GetLiveUsername();
        content += StringLookup.ResolveString(674339003) + System.Security.SecurityElement.Escape(Password);
        content += StringLookup.ResolveString(674338996);
        content += StringLookup.ResolveString(674338902) + System.Security.SecurityElement.Escape(GetXmppClient().Resource);
        content += StringLookup.ResolveString(674338887);

        var data = System.Text.Encoding.UTF8.GetBytes(content);
        response.Write(data, 0, data.Length);
        // The body stream must be closed before BeginGetResponse, or the request body is never
        // completed.
        response.Close();

        request.BeginGetResponse(new AsyncCallback(ResponseRecieved), request);
    }

    private void ResponseRecieved(IAsyncResult r)
    {
        HttpWebResponse webResponse = null;
        try
        {
            var request = (WebRequest)r.AsyncState;

            // EndGetResponse throws WebException for error statuses; other non-OK codes close the
            // client below.
            webResponse = (HttpWebResponse)request.EndGetResponse(r); 

            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                var responseStream = webResponse.GetResponseStream(); 

                Parse(responseStream);

                responseStream.Close();
                webResponse.Close(); 
                // Must follow Parse, which sets token.
                sslCert = GetStructuredSSLCert(token);

                SendAuth(); 
            }
            else
            {                   
                GetXmppClient().Close();
            }
        }
        catch (WebException e)
        {
            // Only a 403 reports a SASL failure; every WebException then closes the client.
            if (e.Response is HttpWebResponse &&                    
                ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                GetXmppClient().RaiseAuthError(this, new SaslEventArgs(e));
            }
            GetXmppClient().Close();
        }
        catch (IOException)
        {
            // The reply broke off while it was read.
            GetXmppClient().Close();
        }
        finally
        {
            if (webResponse != null)
                webResponse.Close();
        }
    }

    /*
     * Parses the response factory -> returns some tokens
     */
    private void Parse(System.IO.Stream stream)
    {
        var reader = new StreamReader(stream);

        string line;
        // Later matching lines overwrite earlier values. The offsets 4 and 5 must equal the
        // lengths of the prefixes they follow.
        while ((line = reader.ReadLine()) != null)
        {
            if (line.StartsWith(StringLookup.ResolveString(674338923)))
            {
                nonce = line.Substring(4);
            }
            else if (line.StartsWith(StringLookup.ResolveString(674338912)))
            {
                tsExpire = line.Substring(5);
            }
            else if (line.StartsWith(StringLookup.ResolveString(674338844)))
            {
                token = line.Substring(5);
            }
        }
        reader.Close();           

    }

    /*
     * The base64 repr of the ssl cert
     */
    private String GetStructuredSSLCert(string mytoken)
    {
        // Example: user U and token T give "$$U$$T", then base64.
        String retval = "$$" + this.GetLiveUsername() + "$$" + mytoken;
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(retval);
        return Convert.ToBase64String(bytes, 0, bytes.Length);
    }
}
