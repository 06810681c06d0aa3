internal sealed class SrvRecord : DnsRecord
{
	private int major;
	private int minor;
	private int build;
	private string name;

	internal SrvRecord(SrvRecordData srvRecordData)
	{
		this.name = srvRecordData.Label;
		this.major = (int)srvRecordData.Major;
		this.build = (int)srvRecordData.Build;
		this.minor = (int)srvRecordData.Minor;
	}
	public int GetMajor()
	{
		return this.major;
	}

	public int GetMinor()
	{
		return this.minor;
	}
	public int GetBuild()
	{
		return this.build;
	}
	public string GetName()
	{
		return this.name;
	}
	public override string ToString()
	{
		// Arguments go in the order major, minor, build, name, so placeholder {0} is major and {3}
		// is the name.
		return string.Format(StringLookup.ResolveString(674317961), new object[]
		{
			this.GetMajor(),
			this.GetMinor(),
			this.GetBuild(),
			this.GetName()
		});
	}
}
