/// <summary>
/// Declares small internal interfaces for runnable tasks, providers of stateful objects, readiness
/// checks, stream writing and typed value holders.
/// </summary>
internal interface IRunnable
{
	void Run();
}

internal interface IProvider
{
	IStateful Run();
}

internal interface IStateful
{
	bool IsReady();
	object Run();
	void Reset();
}

internal interface IStreamSink
{
	long Position();
	void Flush();
	void SetLength(int length);
	void Write(byte[] buffer);
	void WriteRange(byte[] buffer, int offset, int count);
}

/// <summary>
/// This inherits two Run methods that differ only in return type, so an implementation must
/// implement at least one of them explicitly.
/// </summary>
internal interface IValueHolder<T> : IRunnable, IStateful
{
	T Value { get; }
}

internal interface IValueProvider<T> : IProvider
{
	IValueHolder<T> IsReady();
}
