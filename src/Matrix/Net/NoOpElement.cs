using Matrix.Xml;

namespace Matrix.Net
{
    /// <summary>
    /// Queued by BoshSocket in place of a whitespace keep-alive: it only makes the next body go out
    /// as an empty poll. The marker itself is never sent.
    /// </summary>
    internal class NoOpElement : XmppXElement
    {
    }
}
