using System;

namespace Matrix.Xmpp.Sasl.Processor.Gssapi
{
    /// <summary>
    /// A failure of the Windows security support provider.
    /// </summary>
    public class SSPIException : Exception
    {
        public SSPIException(string message) : base(message)
        {
        }
    }
}
