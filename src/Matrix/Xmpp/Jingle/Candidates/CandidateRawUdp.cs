/*
 * Declares CandidateRawUdp, an XmppXElement subtype with no members of its own.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Jingle.Candidates
{
    public class CandidateRawUdp : XmppXElement
    {
    }
}
