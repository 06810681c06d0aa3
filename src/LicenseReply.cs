using Matrix;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;

internal sealed class LicenseReply : Iq
{
    /// <summary>
    /// Always carries a payload, an empty LicenseElement when none is given.
    /// </summary>
    public LicenseReply()
    {
        GenerateId();
        SetPayload(new LicenseElement());
    }

    /// <summary>
    /// Does not chain to this(), so it must generate its own id.
    /// </summary>
    public LicenseReply(LicenseElement license)
    {
        GenerateId();
        SetPayload(license);
    }

    public LicenseReply(IqType type) : this()
    {
        Type = type;
    }

    public LicenseReply(Jid to) : this()
    {
        To = to;
    }

    public LicenseReply(Jid to, Jid from) : this(to)
    {
        From = from;
    }

    public LicenseReply(Jid to, Jid from, IqType type) : this(to, from)
    {
        Type = type;
    }

    /// <summary>
    /// The id given here replaces the generated one.
    /// </summary>
    public LicenseReply(Jid to, Jid from, IqType type, string id) : this(to, from, type)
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
