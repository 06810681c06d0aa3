/*
 * Enumerates advanced message processing actions, with None as -1, and named rule conditions.
 */
using Matrix.Attributes;

namespace Matrix.Xmpp.AdvancedMessageProcessing
{
	public enum Action
	{
		None = -1,
		Alert = 0,
		Drop = 1,
		Error = 2,
		Notify = 3
	}

	public enum Condition
	{
		[Name("deliver")]
		Deliver = 0,
		[Name("expire-at")]
		ExpireAt = 1,
		[Name("match-resource")]
		MatchResource = 2
	}
}
