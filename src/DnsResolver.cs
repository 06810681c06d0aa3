/*
 * Resolves DNS records for a stored domain name through the native Windows dnsapi library and
 * turns the results into managed record objects. Both constructors store the name and start the
 * option bits at DnsQueryOptions.Mask, and the paired get and set methods read or change bits of
 * those options before a query. QueryRecords passes the name and the current options to
 * DnsQuery_A, walks the returned native linked list, lets ParseRecord convert each entry, and
 * frees the list afterward. Only SRV entries become records; entries of other types are dropped.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal sealed class DnsResolver
{
    /// <summary>
    /// Bit set of DnsQueryOptions passed unchanged to DnsQuery_A; it is changed only through
    /// SetOption or Initialize.
    /// </summary>
    private DnsQueryOptions queryOptions;
    private string domainName;

    /// <summary>
    /// A return of zero is treated as success, and results then receives the head of a native list
    /// that is later released with DnsRecordListFree.
    /// </summary>
    [DllImport("dnsapi", EntryPoint="DnsQuery_A")]
    private static extern uint DnsQuery_A([MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.U2)] DnsRecordType recordType, [MarshalAs(UnmanagedType.U4)] DnsQueryOptions options, IntPtr servers, [In, Out] ref IntPtr results, IntPtr reserved);
    [DllImport("dnsapi", EntryPoint="DnsRecordListFree")]
    private static extern void DnsRecordListFree(IntPtr recordList, DnsFreeType freeType);
    public DnsResolver()
    {
        this.Initialize(null);
    }

    public DnsResolver(string domainName)
    {
        this.Initialize(domainName);
    }

    public bool GetQueryFlag2()
    {
        return this.HasOption(DnsQueryOptions.UseTcpOnly);
    }

    public void SetQueryFlag2(bool value)
    {
        this.SetOption(DnsQueryOptions.UseTcpOnly, value);
    }

    public bool GetQueryFlag256()
    {
        return this.HasOption(DnsQueryOptions.NoMultiCastIfNoResponse);
    }

    public void SetQueryFlag256(bool value)
    {
        this.SetOption(DnsQueryOptions.NoMultiCastIfNoResponse, value);
    }

    public bool GetQueryFlag32()
    {
        return this.HasOption(DnsQueryOptions.BypassCache);
    }

    public void SetQueryFlag32(bool value)
    {
        this.SetOption(DnsQueryOptions.BypassCache, value);
    }

    public bool GetQueryFlag64()
    {
        return this.HasOption(DnsQueryOptions.NoLocal);
    }

    public void SetQueryFlag64(bool value)
    {
        this.SetOption(DnsQueryOptions.NoLocal, value);
    }

    public bool GetQueryFlag128()
    {
        return this.HasOption(DnsQueryOptions.QueryNoHostsFile);
    }

    public void SetQueryFlag128(bool value)
    {
        this.SetOption(DnsQueryOptions.QueryNoHostsFile, value);
    }

    public bool GetQueryFlag512()
    {
        return this.HasOption(DnsQueryOptions.DontResetTTLValues);
    }

    public void SetQueryFlag512(bool value)
    {
        this.SetOption(DnsQueryOptions.DontResetTTLValues, value);
    }

    public bool GetQueryFlag1()
    {
        return this.HasOption(DnsQueryOptions.NoRecursion);
    }

    public bool GetQueryFlag4096()
    {
        return this.HasOption(DnsQueryOptions.Mask);
    }

    public void SetQueryFlag4096(bool value)
    {
        this.SetOption(DnsQueryOptions.Mask, value);
    }

    public bool GetQueryFlag1048576()
    {
        return this.HasOption(DnsQueryOptions.ReturnMessage);
    }

    public void SetQueryFlag1048576(bool value)
    {
        this.SetOption(DnsQueryOptions.ReturnMessage, value);
    }

    /// <summary>
    /// True only when every bit of option is set, so a partial match on a multi-bit option returns
    /// false.
    /// </summary>
    private bool HasOption(DnsQueryOptions option)
    {
        return ((this.queryOptions & option) == option);
    }

    private void SetOption(DnsQueryOptions option, bool value)
    {
        // Toggles with XOR only when the current state differs from the wanted one, so repeating a
        // call with the same value changes nothing. For example, a clear bit with value true is
        // flipped on, while a set bit with value true is left alone.
        if (((this.queryOptions & option) == option) != value)
        {
            this.queryOptions ^= option;
        }
    }

    public string GetDomainName()
    {
        return this.domainName;
    }

    public void SetDomainName(string domainName)
    {
        this.domainName = domainName;
    }

    /// <summary>
    /// Shared by both constructors; a null name is accepted here, but QueryRecords throws until a
    /// name is set.
    /// </summary>
    private void Initialize(string domainName)
    {
        this.SetDomainName(domainName);
        this.queryOptions = DnsQueryOptions.Mask;
    }

    public void SetQueryFlag1(bool value)
    {
        this.SetOption(DnsQueryOptions.NoRecursion, value);
    }

    public bool GetQueryFlag4()
    {
        return this.HasOption(DnsQueryOptions.BypassCache);
    }

    public void SetQueryFlag4(bool value)
    {
        this.SetOption(DnsQueryOptions.BypassCache, value);
    }

    public bool GetQueryFlag8()
    {
        return this.HasOption(DnsQueryOptions.NoWireQuery);
    }

    public void SetQueryFlag8(bool value)
    {
        this.SetOption(DnsQueryOptions.NoWireQuery, value);
    }

    public bool GetQueryFlag16()
    {
        return this.HasOption(DnsQueryOptions.NoLocal);
    }

    public void SetQueryFlag16(bool value)
    {
        this.SetOption(DnsQueryOptions.NoLocal, value);
    }

    public List<DnsRecord> QueryRecords(DnsRecordType recordType)
    {
        // The query depends on dnsapi, so it runs only on NT-based Windows.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            throw new NotSupportedException(StringLookup.smethod_1(0x28300e87));
        }
        if (this.GetDomainName() == null)
        {
            throw new ArgumentNullException();
        }
        IntPtr ptr;
        IntPtr servers;
        IntPtr head;
        List<DnsRecord> list = new List<DnsRecord>();
        DnsRecord item;
        string name = this.GetDomainName();
        DnsQueryOptions options = this.queryOptions;
        object reserved = new object();
        servers = IntPtr.Zero;
        ptr = IntPtr.Zero;
        // head stays zero unless the query succeeds, so the finally block passes only a list that
        // the query returned.
        head = IntPtr.Zero;
        try
        {
            if (DnsQuery_A(name, recordType, options, servers, ref ptr, IntPtr.Zero) == 0)
            {
                // head keeps the first node because ptr moves along the list, and freeing must
                // start from that first node.
                head = ptr;
                do
                {
                    RawDnsRecord record = (RawDnsRecord) Marshal.PtrToStructure(ptr, typeof(RawDnsRecord));
                    item = this.ParseRecord(ptr, record, reserved);
                    if (item != null)
                    {
                        list.Add(item);
                    }
                    // Next link of the native entry; a zero link ends the loop.
                    ptr = record.Next;
                }
                while (ptr != IntPtr.Zero);
            }
            return list;
        }
        catch (Exception exception)
        {
            throw exception;
        }
        finally
        {
            // Runs on success, on failure and on exception alike; head is still zero when the
            // query did not succeed.
            DnsRecordListFree(head, DnsFreeType.DnsFreeRecordList);
            // servers is passed as the server list and is never allocated here, so this branch only
            // matters if a server list is ever supplied.
            if (servers != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(servers);
            }
        }
    }

    private DnsRecord ParseRecord(IntPtr recordPtr, RawDnsRecord record, object reserved)
    {
        // The record data follows the fixed header in memory, so the pointer is moved past the
        // header. For example, an entry at 0x1000 with a 32-byte header has its data read from
        // 0x1020.
        long num = recordPtr.ToInt64() + Marshal.SizeOf(record);
        recordPtr = new IntPtr(num);
        // Only SRV entries are converted; a null result tells QueryRecords to skip the entry.
        switch (record.Type)
        {
            case DnsRecordType.Srv:
                return new SrvRecord((SrvRecordData) Marshal.PtrToStructure(recordPtr, typeof(SrvRecordData)));
        }
        return null;
    }
}
