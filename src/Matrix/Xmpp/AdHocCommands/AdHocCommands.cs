/*
 * Enumerates command actions as combinable bit flags, plus command status and note severity.
 * Status values after Canceled count up implicitly, so Completed is 1 and Executing is 2.
 */
using System;

namespace Matrix.Xmpp.AdHocCommands
{
	#region << Enums >>
	[Flags]
	public enum Action
	{
		None		= -1,
		Next		= 1,
		Prev		= 2,
		Complete	= 4,
		Execute		= 8,
		Cancel		= 16
	}

	public enum Status
	{
		None		= -1,
		Canceled	= 0,
		Completed,
		Executing 
	}

	public enum NoteType
	{
		Error	= 0,
		Info	= 1,
		Warn	= 2
	}
	#endregion
}
