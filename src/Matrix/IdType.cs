/*
 * IdType selects numeric or Guid ids; StreamType selects client or component streams.
 */
namespace Matrix
{
	public enum IdType
	{
		Numeric = 0,
		Guid = 1
	}

	public enum StreamType
	{
		Client = 0,
		Component = 1
	}
}
