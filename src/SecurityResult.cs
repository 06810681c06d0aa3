/*
 * Holds a success flag and an optional exception; both are set only through the constructors,
 * because the setters are private.
 */
using System;

internal sealed class SecurityResult
{
	private bool success;

	private Exception error;

	public SecurityResult(bool isSuccess)
	{
		SetSuccess(isSuccess);
	}

	public SecurityResult(bool isSuccess, Exception exception)
		: this(isSuccess)
	{
		SetError(exception);
	}

	public bool IsSuccess()
	{
		return success;
	}

	private void SetSuccess(bool isSuccess)
	{
		success = isSuccess;
	}

	public Exception GetError()
	{
		return error;
	}

	private void SetError(Exception exception)
	{
		error = exception;
	}
}
