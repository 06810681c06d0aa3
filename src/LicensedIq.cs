using System;
using System.Linq;
using Matrix.Xml;
using Matrix;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.License;

/// <summary>
/// Represents an Iq request carrying the license document.
/// </summary>
internal sealed class LicensedIq : Iq
{        
    /// <summary>
    /// Every other constructor chains here, so each request gets a generated id and the license
    /// document when one is loaded.
    /// </summary>
    public LicensedIq() 
    {
        GenerateId();

        // With no license loaded, the iq is sent without a payload.
        if (LicenseManager.GetLicenseDocument() != null)
        {
            Add(LicenseManager.GetLicenseDocument());
        }
    }        

    public LicensedIq(IqType type) : this()
    {
        Type = type;            
    }        

    public LicensedIq(Jid to) : this()
    {
        To = to;            
    }

    public LicensedIq(Jid to, Jid from) : this(to)
    {
        From = from;            
    }

    public LicensedIq(Jid to, Jid from, IqType type) : this(to, from)
    {
        Type = type;                        
    }

    /// <summary>
    /// The id given here overwrites the generated one.
    /// </summary>
    public LicensedIq(Jid to, Jid from, IqType type, string id) : this(to, from, type)
    {
        Id = id;
    }

    public LicenseElement GetPayload()
    {
        return Element<LicenseElement>();
    }

    public void SetPayload(LicenseElement value)
    {
        Replace(value);
    }
}
