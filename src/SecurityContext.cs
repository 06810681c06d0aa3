/*
 * Drives the client side of a Windows SSPI security context through secur32, then wraps and
 * unwraps messages with that context. ProcessToken is the entry point. While continueNeeded is
 * true, each incoming token goes to InitializeContext, which acquires credentials once, calls
 * InitializeSecurityContext and sets continueNeeded from the returned status. After the handshake,
 * the next token is unwrapped by Decrypt and the reply is built by Encrypt, both through
 * ContextHandle. The credentials handle, the context handle and continueNeeded persist between
 * calls, so one instance carries one exchange in order.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

internal sealed class SecurityContext
{
	/// <summary>
	/// Set after the first InitializeContext pass, so credentials are acquired only once per
	/// instance across all handshake rounds.
	/// </summary>
	private bool credentialsAcquired;

	private ContextFlags contextFlags;

	private NativeHandlePair credentialsHandle = new NativeHandlePair(0);

	/// <summary>
	/// Filled by InitializeSecurityContext and passed back in on later rounds; Encrypt and Decrypt
	/// read it once the handshake is done.
	/// </summary>
	public NativeHandlePair ContextHandle = new NativeHandlePair(0);

	/// <summary>
	/// Defaults to the current Windows user's name unless a constructor supplies a target. It is
	/// the target string for every InitializeSecurityContext call.
	/// </summary>
	private readonly string targetName = WindowsIdentity.GetCurrent().Name;

	/// <summary>
	/// Starts true, so the first ProcessToken call always begins the handshake.
	/// </summary>
	private bool continueNeeded = true;

	[DllImport("secur32", EntryPoint = "AcquireCredentialsHandle", CharSet = CharSet.Auto)]
	private static extern uint AcquireCredentialsHandle(string principal, string package, int credentialUse, IntPtr logonId, IntPtr authData, IntPtr getKeyFunction, IntPtr getKeyArgument, ref NativeHandlePair credential, ref SequenceState expiry);

	[DllImport("secur32", EntryPoint = "InitializeSecurityContext", CharSet = CharSet.Auto, SetLastError = true)]
	private static extern uint InitializeSecurityContext(ref NativeHandlePair credential, IntPtr context, string target, int contextRequest, int reserved1, int targetDataRep, IntPtr input, int reserved2, out NativeHandlePair newContext, out NativeBufferHandle output, out uint contextAttributes, out SequenceState expiry);

	/// <summary>
	/// This is the same native entry point, declared with by-reference context and input. Later
	/// rounds use it to pass the existing context and the server's token instead of null pointers.
	/// </summary>
	[DllImport("secur32", EntryPoint = "InitializeSecurityContext", CharSet = CharSet.Auto, SetLastError = true)]
	private static extern uint InitializeSecurityContextWithInput(ref NativeHandlePair credential, ref NativeHandlePair context, string target, int contextRequest, int reserved1, int targetDataRep, ref NativeBufferHandle input, int reserved2, out NativeHandlePair newContext, out NativeBufferHandle output, out uint contextAttributes, out SequenceState expiry);

	[DllImport("secur32.Dll", EntryPoint = "QueryContextAttributes", CharSet = CharSet.Auto)]
	public static extern int QueryContextAttributes(ref NativeHandlePair context, uint attribute, out UIntSet buffer);

	[DllImport("secur32.Dll", EntryPoint = "EncryptMessage", CharSet = CharSet.Auto)]
	public static extern int EncryptMessage(ref NativeHandlePair context, uint qualityOfProtection, ref NativeBufferHandle message, uint sequenceNumber);

	[DllImport("secur32.Dll", EntryPoint = "DecryptMessage", CharSet = CharSet.Auto)]
	public static extern int DecryptMessage(ref NativeHandlePair context, ref NativeBufferHandle message, uint sequenceNumber, out uint qualityOfProtection);

	public SecurityContext()
	{
	}

	public SecurityContext(string target)
	{
		targetName = target;
	}

	public SecurityContext(string target, ContextFlags flags)
		: this(target)
	{
		contextFlags = flags;
	}

	public void ProcessToken(byte[] input, out byte[] output)
	{
		if (IsContinueNeeded())
		{
			InitializeContext(input, out output);
			return;
		}
		if (input == null)
		{
			throw new Exception(StringLookup.ResolveString(674361033));
		}
		// Input must be non-null here. It is unwrapped with a zero-length header, so Decrypt
		// yields an empty array. That output is then replaced by the encryption of the fixed
		// 4-byte reply {1,0,0,0}.
		Decrypt(0, input, out output);
		input = new byte[4] { 1, 0, 0, 0 };
		Encrypt(input, out output);
	}

	private void InitializeContext(byte[] input, out byte[] output)
	{
		uint status = default(uint);
		output = null;
		SequenceState expiry = new SequenceState(0);
		if (!credentialsAcquired)
		{
			uint acquireStatus;
			if (contextFlags == ContextFlags.Kerberos)
			{
				acquireStatus = AcquireCredentialsHandle(null, StringLookup.ResolveString(674360979), 2, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref credentialsHandle, ref expiry);
				if (acquireStatus != 0)
				{
					throw new Matrix.Xmpp.Sasl.Processor.Gssapi.SSPIException(StringLookup.ResolveString(674360972) + acquireStatus);
				}
			}
			else if (contextFlags == ContextFlags.Negotiate)
			{
				acquireStatus = AcquireCredentialsHandle(null, StringLookup.ResolveString(674360919), 2, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref credentialsHandle, ref expiry);
				if (acquireStatus != 0)
				{
					throw new Matrix.Xmpp.Sasl.Processor.Gssapi.SSPIException(StringLookup.ResolveString(674360972) + acquireStatus);
				}
			}
			credentialsAcquired = true;
		}
		// Allocated before the try, so the finally disposes it even when a status check throws.
		NativeBufferHandle outputBuffer = new NativeBufferHandle(12288);
		try
		{
			uint contextAttributes;
			// The first round passes no context and no input. Later rounds pass the server's token
			// and the previous round's context handle, which the call overwrites with the new one.
			if (input == null)
			{
				status = InitializeSecurityContext(ref credentialsHandle, IntPtr.Zero, targetName, 2, 0, 0, IntPtr.Zero, 0, out ContextHandle, out outputBuffer, out contextAttributes, out expiry);
			}
			else
			{
				NativeBufferHandle inputBuffer = new NativeBufferHandle(input);
				try
				{
					status = InitializeSecurityContextWithInput(ref credentialsHandle, ref ContextHandle, targetName, 2, 0, 0, ref inputBuffer, 0, out ContextHandle, out outputBuffer, out contextAttributes, out expiry);
				}
				finally
				{
					inputBuffer.Dispose();
				}
			}
			// One status gets its own exception. Of the rest, only 0 and 590610 are accepted and
			// copy the output token; any other value throws with the status appended.
			if (status == 2148074252u)
			{
				throw new Matrix.Xmpp.Sasl.Processor.Gssapi.SSPIException(StringLookup.ResolveString(674360903));
			}
			switch (status)
			{
			default:
				throw new Matrix.Xmpp.Sasl.Processor.Gssapi.SSPIException(StringLookup.ResolveString(674360861) + status);
			case 0u:
			case 590610u:
				output = outputBuffer.ToByteArray();
				break;
			}
		}
		finally
		{
			outputBuffer.Dispose();
		}
		// Only status 0 ends the handshake; the other accepted status keeps continueNeeded true
		// for another round. If an exception was thrown earlier, this line never runs and
		// continueNeeded keeps its old value.
		SetContinueNeeded(status != 0);
	}

	private bool IsContinueNeeded()
	{
		return continueNeeded;
	}

	private void SetContinueNeeded(bool value)
	{
		continueNeeded = value;
	}

	public void Encrypt(byte[] input, out byte[] output)
	{
		output = null;
		NativeHandlePair handle = ContextHandle;
		UIntSet sizes = default(UIntSet);
		// The sizes are queried on each call, and SecurityTrailer and BlockSize from them set the
		// token and padding buffer lengths.
		if (QueryContextAttributes(ref handle, 0u, out sizes) != 0)
		{
			throw new Exception(StringLookup.ResolveString(674360864));
		}
		// The buffers are a token buffer of SecurityTrailer bytes, the caller's data, and a
		// padding buffer of BlockSize bytes. EncryptMessage works on all three, and ToByteArray
		// turns the result into output.
		TypedBytes[] buffers = new TypedBytes[3]
		{
			new TypedBytes(new byte[sizes.SecurityTrailer], BufferKind.Token),
			new TypedBytes(input, BufferKind.Data),
			new TypedBytes(new byte[sizes.BlockSize], BufferKind.Padding)
		};
		NativeBufferHandle message = new NativeBufferHandle(buffers);
		try
		{
			if (EncryptMessage(ref handle, 2147483649u, ref message, 0u) != 0)
			{
				throw new Exception(StringLookup.ResolveString(674361848));
			}
			output = message.ToByteArray();
		}
		finally
		{
			message.Dispose();
		}
	}

	public void Decrypt(int headerLength, byte[] input, out byte[] output)
	{
		output = null;
		NativeHandlePair handle = ContextHandle;
		// Splits input at headerLength. For a 10-byte input and headerLength 4, bytes 0–3 become
		// the Data buffer and bytes 4–9 the Stream buffer. headerLength must lie between 0 and
		// input.Length, or Array.Copy throws.
		byte[] header = new byte[headerLength];
		Array.Copy(input, 0, header, 0, headerLength);
		int bodyLength = input.Length - headerLength;
		byte[] body = new byte[bodyLength];
		Array.Copy(input, headerLength, body, 0, bodyLength);
		TypedBytes[] buffers = new TypedBytes[2]
		{
			new TypedBytes(header, BufferKind.Data),
			new TypedBytes(body, BufferKind.Stream)
		};
		NativeBufferHandle message = new NativeBufferHandle(buffers);
		try
		{
			if (DecryptMessage(ref handle, ref message, 0u, out var _) != 0)
			{
				throw new Exception(StringLookup.ResolveString(674361759));
			}
			// Only the first headerLength bytes of the processed message are returned, so
			// headerLength 0 gives an empty result.
			output = new byte[headerLength];
			Array.Copy(message.ToByteArray(), 0, output, 0, headerLength);
		}
		finally
		{
			message.Dispose();
		}
	}
}
