using System;
using System.Threading;

/// <summary>
/// One connect through a proxy, as SocketTransportBase.Connect returns it: completes once the
/// tunnel stands or has failed.
/// </summary>
internal sealed class Connection
{
	private readonly ManualResetEvent completed = new ManualResetEvent(false);

	private volatile Exception error;

	public bool IsCompleted()
	{
		return completed.WaitOne(0);
	}

	/// <summary>
	/// The failure, or null when the tunnel stands (or while the connect still runs).
	/// </summary>
	public Exception GetError()
	{
		return error;
	}

	/// <summary>
	/// Waits until the connect completes; false when the time ran out first.
	/// </summary>
	public bool Wait(int millisecondsTimeout)
	{
		return completed.WaitOne(millisecondsTimeout);
	}

	internal void Complete(Exception value)
	{
		error = value;
		completed.Set();
	}
}
