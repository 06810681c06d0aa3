namespace Matrix.Xmpp.Sasl.Processor
{
    /// <summary>
    /// The base of the extra settings a SASL mechanism takes.
    /// </summary>
    public abstract class SaslProperties
    {
    }
}
