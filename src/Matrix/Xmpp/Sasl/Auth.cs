/*
 * SASL auth element whose mechanism is stored as an attribute, converted to and from SaslMechanism
 * through Mechanism's helpers.
 */
using Matrix.Xmpp.Base;
namespace Matrix.Xmpp.Sasl{
	public partial class Auth : Matrix.Xmpp.Base.Sasl
	{
		public Auth() { }

		public Auth(SaslMechanism mechanism) : this()
		{
			this.SaslMechanism = mechanism;
		}
		/// <summary>
		/// Chaining sets the mechanism attribute before the text content; mechanism text that is
		/// not recognised becomes SaslMechanism.None.
		/// </summary>
		public Auth(string mechanism, string text) : this(Mechanism.ParseMechanism(mechanism))
		{
			this.Value = text;
		}
		public Auth(SaslMechanism mechanism, string text) : this(mechanism)
		{
			this.Value = text;
		}
		public SaslMechanism SaslMechanism
		{
			get
			{
				// An attribute that is missing or unrecognised reads back as SaslMechanism.None.
				return Mechanism.ParseMechanism(base.GetAttribute(StringLookup.ResolveString(674362074)));
			}
			set
			{
				base.SetAttribute(StringLookup.ResolveString(674362074), Mechanism.FormatMechanism(value));
			}
		}
	}
}
