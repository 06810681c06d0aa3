/*
 * Declares plain data structs: a split counter, byte-array groups, number quadruples, string
 * records with length fields, and a DNS record header whose fields map onto a native layout
 * through MarshalAs sizes and an explicit-layout union.
 */
using System;
using System.Runtime.InteropServices;

internal struct SequenceState
{
	public uint LowPart;
	public int HighPart;

	/// <summary>
	/// The argument is not read; both parts of the counter start at zero.
	/// </summary>
	public SequenceState(int unused)
	{
		LowPart = 0u;
		HighPart = 0;
	}
}

internal struct ByteBuffers
{
	public byte[] First;
	public byte[] Second;
	public byte[] Third;
	public byte[] Fourth;
}

/// <summary>
/// Field order and the MarshalAs sizes define the native layout: Type and DataLength marshal as
/// 16-bit values, Ttl and Reserved as 32-bit values. Reordering fields changes that layout.
/// </summary>
internal struct RawDnsRecord
{
	public IntPtr Next;
	public string Name;
	[MarshalAs(UnmanagedType.U2)]
	public DnsRecordType Type;
	[MarshalAs(UnmanagedType.U2)]
	public ushort DataLength;
	public ValueUnion Flags;
	[MarshalAs(UnmanagedType.U4)]
	public uint Ttl;
	[MarshalAs(UnmanagedType.U4)]
	public uint Reserved;

	/// <summary>
	/// Bits and Raw share offset 0, so both names read and write the same 32-bit value.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct ValueUnion
	{
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.U4)]
		public uint Bits;
		[FieldOffset(0)]
		[MarshalAs(UnmanagedType.U4)]
		public uint Raw;
	}
}

internal struct EntryQuad
{
	public BigNumber Modulus;
	public BigNumber Generator;
	public BigNumber PublicKey;
	public BigNumber PrivateKey;
}

/// <summary>
/// Priority, Weight and Port are 16-bit unsigned, so each ranges from 0 to 65535.
/// </summary>
internal struct SrvRecordData
{
	public string Target;
	public ushort Priority;
	public ushort Weight;
	public ushort Port;
	public ushort Pad;
}

internal struct UIntQuad
{
	public uint Alpha;
	public uint Beta;
	public uint Gamma;
	public uint Delta;
}

internal struct TaggedRecord
{
	public string Title;
	public int TitleLength;
	public string Subtitle;
	public int SubtitleLength;
	public string Description;
	public int DescriptionLength;
	public int Flags;
}

internal struct UIntSet
{
	public uint MaxToken;
	public uint MaxSignature;
	public uint BlockSize;
	public uint SecurityTrailer;
}
