/*
 * Element whose text content is a SASL mechanism name. It also holds the shared conversion between
 * names and SaslMechanism values used by Auth.
 */
using Matrix.Xml;
using System.Linq;
namespace Matrix.Xmpp.Sasl{
	public partial class Mechanism : XmppXElement
	{
		public Mechanism() { }

		public Mechanism(SaslMechanism mechanism) : this()
		{
			this.SaslMechanism = mechanism;
		}
		public SaslMechanism SaslMechanism
		{
			get
			{
				return Mechanism.ParseMechanism(this.Value);
			}
			set
			{
				this.Value = Mechanism.FormatMechanism(value);
			}
		}
		/// <summary>
		/// Linear scan over all enum values comparing display names with ordinal, case-sensitive
		/// equality; no match, including null text, returns SaslMechanism.None.
		/// </summary>
		internal static SaslMechanism ParseMechanism(string text)
		{
			foreach (SaslMechanism saslMechanism in EnumParser.GetValues<SaslMechanism>().Cast<SaslMechanism>())
			{
				if (EnumNameConverter.GetDisplayName(saslMechanism) == text)
				{
					return saslMechanism;
				}
			}
			return SaslMechanism.None;
		}
		internal static string FormatMechanism(SaslMechanism mechanism)
		{
			return EnumNameConverter.GetDisplayName(mechanism);
		}
		/// <summary>
		/// Reads an attribute rather than the text content that SaslMechanism uses.
		/// </summary>
		internal string GetMechanismName()
		{
			return base.GetAttribute(StringLookup.ResolveString(674338715), StringLookup.ResolveString(674338741));
		}
	}
}
