/*
 * Defines iq types, message types, presence types and show values; each named member carries a
 * Name attribute with its lowercase text form.
 */
using Matrix.Attributes;

namespace Matrix.Xmpp
{
	public enum IqType
	{
		[Name("get")]
		Get = 0,
		[Name("set")]
		Set = 1,
		[Name("result")]
		Result = 2,
		[Name("error")]
		Error = 3
	}

	public enum MessageType
	{
		/// <summary>
		/// Normal is -1, so the zero default of MessageType is Error.
		/// </summary>
		[Name("normal")]
		Normal = -1,
		[Name("error")]
		Error = 0,
		[Name("chat")]
		Chat = 1,
		[Name("groupchat")]
		GroupChat = 2,
		[Name("headline")]
		Headline = 3
	}

	public enum PresenceType
	{
		/// <summary>
		/// Available is -1, so default(PresenceType) is Subscribe.
		/// </summary>
		[Name("available")]
		Available = -1,
		[Name("subscribe")]
		Subscribe = 0,
		[Name("subscribed")]
		Subscribed = 1,
		[Name("unsubscribe")]
		Unsubscribe = 2,
		[Name("unsubscribed")]
		Unsubscribed = 3,
		[Name("unavailable")]
		Unavailable = 4,
		[Name("invisible")]
		Invisible = 5,
		[Name("visible")]
		Visible = 6,
		[Name("error")]
		Error = 7,
		[Name("probe")]
		Probe = 8
	}

	public enum Show
	{
		None = -1,
		[Name("away")]
		Away = 0,
		[Name("chat")]
		Chat = 1,
		[Name("dnd")]
		DoNotDisturb = 2,
		[Name("xa")]
		ExtendedAway = 3
	}
}
