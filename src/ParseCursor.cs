using System;

/// <summary>
/// Stores entries in five parallel arrays sharing one count. All five must stay the same length.
/// </summary>
internal sealed class ParseCursor : SpanMarker
{
	private int count;
	/// <summary>
	/// The arrays start at 8 slots and double when full: 8, 16, 32, and so on.
	/// </summary>
	private int[] startOffsets = new int[8];
	private int[] endOffsets = new int[8];
	private int[] valueStarts = new int[8];
	private int[] valueEnds = new int[8];
	private bool[] literals = new bool[8];

	/**
	* Constructs an empty cursor.
	*/
	public ParseCursor()
	{
	}

	/**
	* The number of entries stored.
	* @return The number of entries
	*/
	public int GetCount()
	{
		return count;
	}

	/**
	* Retrieves the start offset of the entry at <code>index</code>.
	* @param index The index to check
	* @return The start offset of <code>index</code>.
	*/
	public int GetStartOffset(int index)
	{
		// A negative index is rejected by the array access itself.
		if (index >= count)
			throw new IndexOutOfRangeException();
		return startOffsets[index];
	}

	/**
	* Retrieves the end offset of the entry at <code>index</code>.
	* @param index The index to check
	* @return The end offset of <code>index</code>.
	*/
	public int GetEndOffset(int index)
	{
		if (index >= count)
			throw new IndexOutOfRangeException();
		return endOffsets[index];
	}

	/**
	* Retrieves the value start offset of the entry at <code>index</code>.
	* @param index The index to check
	* @return The value start offset of <code>index</code>.
	*/
	public int GetValueStart(int index)
	{
		if (index >= count)
			throw new IndexOutOfRangeException();
		return valueStarts[index];
	}

	/**
	* Retrieves the value end offset of the entry at <code>index</code>.
	* @param index The index to check
	* @return The value end offset of <code>index</code>.
	*/
	public int GetValueEnd(int index)
	{
		if (index >= count)
			throw new IndexOutOfRangeException();
		return valueEnds[index];
	}

	/**
	* Retrieves the flag stored for the entry at <code>index</code>.
	* @param index The index to check
	* @return The flag of <code>index</code>.
	*/
	public bool IsLiteral(int index)
	{
		if (index >= count)
			throw new IndexOutOfRangeException();
		return literals[index];
	}

	/**
	* Empties all index data.
	*/
	public void Reset()
	{
		// Old slots are kept and overwritten by later Add calls.
		count = 0;
	}

	/**
	* Adds index data.
	* @param start The start offset of the entry
	* @param end The end offset of the entry
	* @param valueStart The value start offset of the entry
	* @param valueEnd The value end offset of the entry
	* @param literal The flag of the entry
	*/
	public void Add(int start, int end, int valueStart, int valueEnd, bool literal)
	{
		// All arrays grow together because they share one count.
		if (count == startOffsets.Length)
		{
			startOffsets = Grow(startOffsets);
			endOffsets = Grow(endOffsets);
			valueStarts = Grow(valueStarts);
			valueEnds = Grow(valueEnds);
			literals = Grow(literals);
		}

		startOffsets[count] = start;
		endOffsets[count] = end;
		valueStarts[count] = valueStart;
		valueEnds[count] = valueEnd;
		literals[count] = literal;
		++count;
	}

	/// <summary>
	/// Throws on the first entry whose bytes from start to end equal those of an earlier entry of
	/// the same length. The exception carries that entry's start offset. Two empty ranges count as
	/// equal, since the loop exits at once with len = -1.
	/// </summary>
	public void ValidateMatches(byte[] data)
	{
		for (int i = 1; i < count; i++)
		{
			int length = endOffsets[i] - startOffsets[i];

			for (int j = 0; j < i; j++)
			{
				if (endOffsets[j] - startOffsets[j] == length)
				{
					int len = length;
					int pos1 = startOffsets[i], pos2 = startOffsets[j];

					while (--len >= 0)
					{
						if (data[pos1++] != data[pos2++])
							break;
					}

					// len < 0 means every byte matched.
					if (len < 0)
						throw new ErrorDetailException(startOffsets[i], (byte)2);
				}
			}
		}
	}

	private static int[] Grow(int[] array)
	{
		int[] old = array;
		array = new int[old.Length << 1];
		Array.Copy(old, 0, array, 0, old.Length);
		return array;
	}

	private static bool[] Grow(bool[] array)
	{
		bool[] old = array;
		array = new bool[old.Length << 1];
		Array.Copy(old, 0, array, 0, old.Length);
		return array;
	}
}
