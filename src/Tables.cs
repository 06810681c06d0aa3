/// <summary>
/// Static readonly fields can be assigned only in this class's static initializers or static
/// constructor.
/// </summary>
internal sealed class LookupTables
{
	public static readonly char[][] CharRows;
	public static readonly char[,] CharGridA;
	public static readonly char[,] CharGridB;
	public static readonly int SizeLimit;
	public static readonly int BaseValue;
	public static readonly int MaxValue;
	public static readonly int[] IntRows;
	public static readonly int[,] IntGrid;
}

/// <summary>
/// These statics are writable and shared by every caller.
/// </summary>
internal class TableData
{
	public static int Offset;
	public static int[] TableOne;
	public static int[] TableTwo;
	public static int[] TableThree;
	public static int[] TableFour;
	public static int[] TableFive;
}

internal sealed class ConstantTable
{
	public static readonly int[] Values;
}

internal sealed class LookupTablePair
{
	public static readonly int[,] Grid;
	public static readonly int[] Vector;
}
