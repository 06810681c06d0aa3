/*
 * Reads the offered mechanisms from the Mechanism children and maps each one to its SaslMechanism
 * value. SupportsMechanism reads them again on every call and tests for the value with Contains.
 */
using System.Collections.Generic;
using System.Linq;
using Matrix.Xml;

namespace Matrix.Xmpp.Sasl
{
    /// <summary>
    /// The SASL mechanisms a server offers.
    /// </summary>
    public class Mechanisms : XmppXElement
    {
        public IEnumerable<SaslMechanism> GetMechanisms()
        {
            return Elements<Mechanism>().Select(m => m.SaslMechanism);
        }

        public bool SupportsMechanism(SaslMechanism mechanism)
        {
            return GetMechanisms().Contains(mechanism);
        }
    }
}
