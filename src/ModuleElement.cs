using Matrix.Xml;

/// <summary>
/// Exposes three values by fixed tag names. Each getter reads the name its setter writes.
/// </summary>
internal sealed class ModuleElement : XmppXElement
{
    public void SetTagOne(string value)
    {
        SetTag(StringLookup.ResolveString(674358489), value);
    }

    public string GetTagOne()
    {
        return GetTag(StringLookup.ResolveString(674358489));
    }

    public void SetTagTwo(string value)
    {
        SetTag(StringLookup.ResolveString(674358486), value);
    }

    public string GetTagTwo()
    {
        return GetTag(StringLookup.ResolveString(674358486));
    }

    public void SetTagThree(string value)
    {
        SetTag(StringLookup.ResolveString(674358464), value);
    }

    public string GetTagThree()
    {
        return GetTag(StringLookup.ResolveString(674358464));
    }
}
