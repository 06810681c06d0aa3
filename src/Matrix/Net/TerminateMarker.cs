using Matrix.Xml;

namespace Matrix.Net
{
    /// <summary>
    /// Queued by BoshSocket in place of the stream end tag: the next body gets the type terminate.
    /// The marker itself is never sent.
    /// </summary>
    internal class TerminateMarker : XmppXElement
    {
    }
}
