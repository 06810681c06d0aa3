/*
 * Selects the transport: a plain socket (0, the default) or BOSH (1).
 */
namespace Matrix.Net
{
	public enum Transport
	{
		Socket = 0,
		Bosh = 1
	}
}
