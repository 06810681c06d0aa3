/*
 * Copies managed byte arrays into unmanaged memory and back. A NativeByteBlock holds a length, a
 * kind code and a pointer to its own AllocHGlobal copy of the bytes. A NativeBufferHandle owns an
 * unmanaged array of Count such blocks, releases memory in Dispose, and ToByteArray joins the
 * blocks into one managed array. TypedBytes pairs input data with its kind for the multi-block
 * constructor.
 */
using System;
using System.Runtime.InteropServices;

internal struct NativeBufferHandle : IDisposable
{
	public int Version;
	public int Count;
	public IntPtr Handle;

	public NativeBufferHandle(int size)
	{
		Version = 0;
		Count = 1;
		NativeByteBlock block = new NativeByteBlock(size);
		// The block struct is marshaled into its own allocation, so Handle points at one
		// NativeByteBlock whose Pointer owns a second allocation holding the bytes.
		Handle = Marshal.AllocHGlobal(Marshal.SizeOf(block));
		Marshal.StructureToPtr(block, Handle, false);
	}

	public NativeBufferHandle(byte[] data)
	{
		Version = 0;
		Count = 1;
		NativeByteBlock block = new NativeByteBlock(data);
		Handle = Marshal.AllocHGlobal(Marshal.SizeOf(block));
		Marshal.StructureToPtr(block, Handle, false);
	}

	internal NativeBufferHandle(TypedBytes[] buffers)
	{
		if (buffers == null || buffers.Length == 0)
			throw new ArgumentException(StringLookup.ResolveString(674361192));

		Version = 0;
		Count = buffers.Length;

		// Entries are written by hand at i * blockSize: Length at offset 0, BlockType at intSize,
		// Pointer at 2 * intSize, matching the field order of NativeByteBlock.
		int blockSize = Marshal.SizeOf(typeof(NativeByteBlock));
		int intSize = Marshal.SizeOf(typeof(int));
		Handle = Marshal.AllocHGlobal(blockSize * Count);

		for (int i = 0; i < buffers.Length; i++)
		{
			NativeByteBlock block = new NativeByteBlock(buffers[i].Data, buffers[i].Kind);
			int offset = i * blockSize;
			Marshal.WriteInt32(Handle, offset, block.Length);
			Marshal.WriteInt32(Handle, offset + intSize, block.BlockType);
			Marshal.WriteIntPtr(Handle, offset + intSize + intSize, block.Pointer);
		}
	}

	public void Dispose()
	{
		if (Handle == IntPtr.Zero)
			return;

		// A single-block handle reads the struct back so that block.Dispose frees the byte
		// allocation before Handle itself is freed.
		if (Count == 1)
		{
			NativeByteBlock block = (NativeByteBlock)Marshal.PtrToStructure(Handle, typeof(NativeByteBlock));
			block.Dispose();
		}
		else
		{
			int blockSize = Marshal.SizeOf(typeof(NativeByteBlock));
			int intSize = Marshal.SizeOf(typeof(int));
			for (int i = 1; i < Count; i++)
			{
				int pointerOffset = i * blockSize + intSize + intSize;
				IntPtr pointer = Marshal.ReadIntPtr(Handle, pointerOffset);
				Marshal.FreeHGlobal(pointer);
			}
		}

		Marshal.FreeHGlobal(Handle);
		// Zeroing Handle makes a repeated Dispose on this same struct return early; copies of the
		// struct still hold the old pointer.
		Handle = IntPtr.Zero;
	}

	public byte[] ToByteArray()
	{
		byte[] result = null;

		if (Handle == IntPtr.Zero)
			throw new InvalidOperationException(StringLookup.ResolveString(674361139));

		if (Count == 1)
		{
			NativeByteBlock block = (NativeByteBlock)Marshal.PtrToStructure(Handle, typeof(NativeByteBlock));
			// An empty single block leaves result null, not an empty array.
			if (block.Length > 0)
			{
				result = new byte[block.Length];
				Marshal.Copy(block.Pointer, result, 0, block.Length);
			}
		}
		else
		{
			int blockSize = Marshal.SizeOf(typeof(NativeByteBlock));
			int intSize = Marshal.SizeOf(typeof(int));

			// Example: blocks of 3 and 5 bytes give a total of 8; the first fills positions 0 to
			// 2, the second positions 3 to 7.
			int total = 0;
			for (int i = 0; i < Count; i++)
				total += Marshal.ReadInt32(Handle, i * blockSize);

			result = new byte[total];
			int position = 0;
			for (int i = 0; i < Count; i++)
			{
				int offset = i * blockSize;
				int length = Marshal.ReadInt32(Handle, offset);
				IntPtr pointer = Marshal.ReadIntPtr(Handle, offset + intSize + intSize);
				// Empty blocks have a zero Pointer, so the copy is skipped and position advances
				// by zero.
				if (length > 0)
					Marshal.Copy(pointer, result, position, length);
				position += length;
			}
		}

		return result;
	}
}

internal struct NativeByteBlock : IDisposable
{
	public int Length;
	public int BlockType;
	public IntPtr Pointer;

	public NativeByteBlock(int size)
	{
		Length = size;
		BlockType = (int)BufferKind.Token;
		// AllocHGlobal does not zero memory, so the contents are undefined until written.
		Pointer = Marshal.AllocHGlobal(size);
	}

	public NativeByteBlock(byte[] data)
	{
		Length = data.Length;
		BlockType = (int)BufferKind.Token;
		Pointer = Marshal.AllocHGlobal(Length);
		Marshal.Copy(data, 0, Pointer, Length);
	}

	public NativeByteBlock(byte[] data, BufferKind kind)
	{
		BlockType = (int)kind;
		// Null or empty data gives Length 0 and a zero Pointer without allocating, which Dispose
		// and ToByteArray both handle.
		if (data != null && data.Length != 0)
		{
			Length = data.Length;
			Pointer = Marshal.AllocHGlobal(Length);
			Marshal.Copy(data, 0, Pointer, Length);
			return;
		}

		Length = 0;
		Pointer = IntPtr.Zero;
	}

	public void Dispose()
	{
		if (Pointer != IntPtr.Zero)
		{
			Marshal.FreeHGlobal(Pointer);
			Pointer = IntPtr.Zero;
		}
	}
}

internal struct TypedBytes
{
	public byte[] Data;
	public BufferKind Kind;

	public TypedBytes(byte[] data, BufferKind kind)
	{
		Data = data;
		Kind = kind;
	}
}

internal struct NativeHandlePair
{
	public IntPtr Lower;
	public IntPtr Upper;

	/// <summary>
	/// The argument is not read; both pointers start at IntPtr.Zero.
	/// </summary>
	public NativeHandlePair(int unused)
	{
		Upper = IntPtr.Zero;
		Lower = IntPtr.Zero;
	}
}
