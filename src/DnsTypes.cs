using System;

/// <summary>
/// The base of the records a DNS query returns.
/// </summary>
internal abstract class DnsRecord
{
}

/// <summary>
/// The DNS record types the resolver asks for, as the native DNS API numbers them.
/// </summary>
internal enum DnsRecordType : ushort
{
    Srv = 33
}

/// <summary>
/// The options of a native DNS query.
/// </summary>
[Flags]
internal enum DnsQueryOptions : uint
{
    Mask = 0,
    UseTcpOnly = 2,
    NoRecursion = 4,
    BypassCache = 8,
    NoWireQuery = 16,
    NoLocal = 32,
    QueryNoHostsFile = 64,
    ReturnMessage = 512,
    NoMultiCastIfNoResponse = 2048,
    DontResetTTLValues = 1048576
}

/// <summary>
/// How the native DNS API frees a record list.
/// </summary>
internal enum DnsFreeType
{
    DnsFreeRecordList = 1
}
