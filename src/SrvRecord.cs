internal sealed class SrvRecord : DnsRecord
{
	private int priority;
	private int weight;
	private int port;
	private string name;

	internal SrvRecord(SrvRecordData srvRecordData)
	{
		this.name = srvRecordData.Target;
		this.priority = srvRecordData.Priority;
		this.port = srvRecordData.Port;
		this.weight = srvRecordData.Weight;
	}
	public int GetPriority()
	{
		return this.priority;
	}

	public int GetWeight()
	{
		return this.weight;
	}
	public int GetPort()
	{
		return this.port;
	}
	public string GetName()
	{
		return this.name;
	}
	public override string ToString()
	{
		// Arguments go in the order priority, weight, port, name, so placeholder {0} is the
		// priority and {3} is the name.
		return string.Format(StringLookup.ResolveString(674317961), new object[]
		{
			this.GetPriority(),
			this.GetWeight(),
			this.GetPort(),
			this.GetName()
		});
	}
}
