/*
 * Declares Server.Error, a Base.Error subtype that adds no members.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Server
{
    public class Error : Matrix.Xmpp.Base.Error
    {
    }
}
