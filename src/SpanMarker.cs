internal class SpanMarker
{
	/// <summary>
	/// Both indexes start at -1, so an unset name end or end can be told apart from position zero.
	/// </summary>
	private int nameEnd = -1;
	private int endIndex = -1;
	private char startChar;
	private char endChar;
	public int GetNameEnd()
	{
		return this.nameEnd;
	}
	public void SetNameEnd(int value)
	{
		this.nameEnd = value;
	}
	public int GetEndIndex()
	{
		return this.endIndex;
	}
	public void SetEndIndex(int value)
	{
		this.endIndex = value;
	}
	public char GetStartChar()
	{
		return this.startChar;
	}
	public void SetStartChar(char value)
	{
		this.startChar = value;
	}
	public char GetEndChar()
	{
		return this.endChar;
	}
	public void SetEndChar(char value)
	{
		this.endChar = value;
	}
}
