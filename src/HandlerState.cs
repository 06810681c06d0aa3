using System;

/// <summary>
/// Holds a callback with its tag, text and bytes. Setters store references, so the byte array stays
/// shared with the caller.
/// </summary>
internal sealed class HandlerState
{
    private EventHandler<Matrix.EventArgs> handler;
    private object tag;
    private string text;
    private byte[] data;

    internal EventHandler<Matrix.EventArgs> GetHandler()
    {
        return handler;
    }

    internal void SetHandler(EventHandler<Matrix.EventArgs> value)
    {
        handler = value;
    }

    internal object GetTag()
    {
        return tag;
    }

    internal void SetTag(object value)
    {
        tag = value;
    }

    internal string GetText()
    {
        return text;
    }

    internal void SetText(string value)
    {
        text = value;
    }

    internal byte[] GetData()
    {
        return data;
    }

    internal void SetData(byte[] value)
    {
        data = value;
    }
}
