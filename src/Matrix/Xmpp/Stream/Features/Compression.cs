/*
 * Declares Features.Compression, a Compression.Compression subtype that adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Stream.Features
{
    public class Compression : Matrix.Xmpp.Compression.Compression
    {
    }
}
