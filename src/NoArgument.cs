internal static partial class InstanceFactory
{
	/// <summary>
	/// Marks an argument slot that the constructor does not take.
	/// </summary>
	private sealed class NoArgument
	{
	}
}
