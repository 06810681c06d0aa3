/*
 * SASL failure element whose condition is a child tag named after a FailureCondition display name,
 * plus an optional text tag.
 */
using Matrix.Xml;
using System.Linq;
namespace Matrix.Xmpp.Sasl{
	public partial class Failure : XmppXElement
	{
		public Failure() { }

		public Failure(FailureCondition condition) : this()
		{
			this.Condition = condition;
		}
		public FailureCondition Condition
		{
			get
			{
				// Enum values are checked in declaration order, and the first one whose tag is
				// present wins, so the order matters if several tags exist.
				foreach (FailureCondition failureCondition in EnumParser.GetValues<FailureCondition>().Cast<FailureCondition>())
				{
					if (base.HasTag(EnumNameConverter.GetDisplayName(failureCondition)))
					{
						return failureCondition;
					}
				}
				return FailureCondition.UnknownCondition;
			}
			set
			{
				// UnknownCondition has no tag to write; setting it leaves the element unchanged.
				if (value != FailureCondition.UnknownCondition)
				{
					base.SetTag(EnumNameConverter.GetDisplayName(value));
				}
			}
		}
		public string Text
		{
			get
			{
				return base.GetTag(StringLookup.ResolveString(674336609));
			}
			set
			{
				base.SetTag(StringLookup.ResolveString(674336609), value);
			}
		}
	}
}
