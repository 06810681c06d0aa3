using System;

/// <summary>
/// One string per enum field, read by GetStringValue, which falls back to the member name when the
/// attribute is absent.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
internal sealed class StringValueAttribute : Attribute
{
    private readonly string name;

    // This is a positional argument
    public StringValueAttribute(string name)
    {
        this.name = name;
    }

    public string GetValue()
    {
        return name;
    }
}


/// <summary>
/// Read by GetIntValue, which returns -1 when a field lacks this attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
internal sealed class IntValueAttribute : Attribute
{
    private readonly int value;

    // This is a positional argument
    public IntValueAttribute(int value)
    {
        this.value = value;
    }

    public int GetValue()
    {
        return value;
    }
}
