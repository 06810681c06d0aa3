using System;
using System.Text;

static class PasswordHelper
{
	/// <summary>
	/// Only PrepareNode rejects these characters; the plain and resource profiles pass them on to
	/// the bidi checks.
	/// </summary>
	static char[] BidiControlChars = {
		// BidiControl
		(char)0x200E,	// LEFT-TO-RIGHT MARK                 # Cf       [1] LEFT-TO-RIGHT MARK
		(char)0x200F,	// RIGHT-TO-LEFT MARK                 # Cf       [1] RIGHT-TO-LEFT MARK
		(char)0x202A,	// LEFT-TO-RIGHT EMBEDDING            # Cf       [1] LEFT-TO-RIGHT EMBEDDING
		(char)0x202B,	// RIGHT-TO-LEFT EMBEDDING            # Cf       [1] RIGHT-TO-LEFT EMBEDDING
		(char)0x202C,	// POP DIRECTIONAL FORMATTING         # Cf       [1] POP DIRECTIONAL FORMATTING
		(char)0x202D,	// LEFT-TO-RIGHT OVERRIDE             # Cf       [1] LEFT-TO-RIGHT OVERRIDE
		(char)0x202E,	// RIGHT-TO-LEFT OVERRIDE             # Cf       [1] RIGHT-TO-LEFT OVERRIDE
		(char)0x206A,	// INHIBIT SYMMETRIC SWAPPING         # Cf       [1] INHIBIT SYMMETRIC SWAPPING
		(char)0x206B,	// ACTIVATE SYMMETRIC SWAPPING        # Cf       [1] ACTIVATE SYMMETRIC SWAPPING
		(char)0x206C,	// INHIBIT ARABIC FORM SHAPING        # Cf       [1] INHIBIT ARABIC FORM SHAPING
		(char)0x206D,	// ACTIVATE ARABIC FORM SHAPING       # Cf       [1] ACTIVATE ARABIC FORM SHAPING
		(char)0x206E,	// NATIONAL DIGIT SHAPES              # Cf       [1] NATIONAL DIGIT SHAPES
		(char)0x206F 	// NOMINAL DIGIT SHAPES               # Cf       [1] NOMINAL DIGIT SHAPES
	};


	/// <summary>
	/// Same as PrepareWithUnassigned(value, false), so any Unassigned match is rejected.
	/// </summary>
	public static string Prepare(string value)
	{
		return PrepareWithUnassigned(value, false);
	}


	/// <summary>
	/// Maps, normalizes and checks the given string.
	/// </summary>
	/// <param name="value"></param>
	/// <param name="allowUnassigned">
	/// Allows unassigned code points.
	/// </param>
	/// <returns></returns>
	public static string PrepareWithUnassigned(string value, bool allowUnassigned)
	{
		// Null is rejected before any table is read.
		if (value == null)
			throw new NullReferenceException();

		StringBuilder sb = new StringBuilder(value);

		if (!allowUnassigned)
		{
			// This check runs on the raw input, before any character is removed or mapped.
			if (ContainsAnyInRanges(sb, StringPrepTables.Unassigned))
				throw new StringResources(StringResources.UnassignedCodePoint);
		}

		RemoveChars(sb, StringPrepTables.MappedToNothing);
		MapChars(sb, StringPrepTables.CaseFoldChars, StringPrepTables.CaseFoldMappings);

		// Every prohibition and bidi check below runs on the string returned here, not on the
		// mapped builder.
		sb = new StringBuilder(KoreanSortKeyBuilder.Normalize(sb.ToString()));
		if (ContainsAny(sb, StringPrepTables.NonAsciiSpaces) ||
			ContainsAnyInRanges(sb, StringPrepTables.NonAsciiControls) ||
			ContainsAnyInRanges(sb, StringPrepTables.PrivateUse) ||
			ContainsAnyInRanges(sb, StringPrepTables.NonCharacters) ||
			ContainsAnyInRanges(sb, StringPrepTables.Surrogates) ||
			ContainsAnyInRanges(sb, StringPrepTables.NotForPlainText) ||
			ContainsAnyInRanges(sb, StringPrepTables.NotForCanonical) ||
			ContainsAnyInRanges(sb, StringPrepTables.DisplayChanging))
			throw new StringResources(StringResources.ProhibitedCharacter);

		// If a string contains any RandAL character, the string MUST NOT contain any LCat character.
		bool containsR_ALCat = ContainsAnyInRanges(sb, StringPrepTables.RandALCat);
		bool containsLCat = ContainsAnyInRanges(sb, StringPrepTables.LCat);
		if (containsR_ALCat && containsLCat)
			throw new StringResources(StringResources.MixedDirections);

		// If a string contains any RandALCat character, an RandALCat character MUST be the first character of the
		// string, and an RandALCat character MUST be the last character of the string.
		if (containsR_ALCat)
		{
			// sb[0] is always in range here, because a RandALCat match means the string holds at
			// least one character.
			if (!IsInRanges(sb[0], StringPrepTables.RandALCat) || !IsInRanges(sb[sb.Length - 1], StringPrepTables.RandALCat))
				throw new StringResources(StringResources.RightToLeftNotAtEnds);
		}
		return sb.ToString();
	}


	public static string PrepareNode(string value)
	{
		return PrepareNodeWithUnassigned(value, false);
	}


	/// <summary>
	/// Checks everything the plain profile does, plus NodeprepProhibited, AsciiControls and BidiControlChars.
	/// </summary>
	public static string PrepareNodeWithUnassigned(string value, bool allowUnassigned)
	{
		if (value == null)
			throw new NullReferenceException();

		StringBuilder sb = new StringBuilder(value);

		if (!allowUnassigned)
		{
			if (ContainsAnyInRanges(sb, StringPrepTables.Unassigned))
				throw new StringResources(StringResources.UnassignedCodePoint);
		}

		RemoveChars(sb, StringPrepTables.MappedToNothing);
		MapChars(sb, StringPrepTables.CaseFoldChars, StringPrepTables.CaseFoldMappings);

		sb = new StringBuilder(KoreanSortKeyBuilder.Normalize(sb.ToString()));
		if (ContainsAny(sb, StringPrepTables.NodeprepProhibited) ||
			ContainsAny(sb, StringPrepTables.NonAsciiSpaces) ||
			ContainsAnyInRanges(sb, StringPrepTables.AsciiControls) ||
			ContainsAnyInRanges(sb, StringPrepTables.NonAsciiControls) ||
			ContainsAnyInRanges(sb, StringPrepTables.PrivateUse) ||
			ContainsAnyInRanges(sb, StringPrepTables.NonCharacters) ||
			ContainsAnyInRanges(sb, StringPrepTables.Surrogates) ||
			ContainsAnyInRanges(sb, StringPrepTables.NotForPlainText) ||
			ContainsAnyInRanges(sb, StringPrepTables.NotForCanonical) ||
			ContainsAnyInRanges(sb, StringPrepTables.DisplayChanging) ||
			ContainsAny(sb, BidiControlChars))
			throw new StringResources(StringResources.ProhibitedCharacter);

		// If a string contains any RandAL character, the string MUST NOT contain any LCat character.
		bool containsR_ALCat = ContainsAnyInRanges(sb, StringPrepTables.RandALCat);
		bool containsLCat = ContainsAnyInRanges(sb, StringPrepTables.LCat);
		if (containsR_ALCat && containsLCat)
			throw new StringResources(StringResources.MixedDirections);

		// If a string contains any RandALCat character, an RandALCat character MUST be the first character of the
		// string, and an RandALCat character MUST be the last character of the string.
		if (containsR_ALCat)
		{
			if (!IsInRanges(sb[0], StringPrepTables.RandALCat) || !IsInRanges(sb[sb.Length - 1], StringPrepTables.RandALCat))
				throw new StringResources(StringResources.RightToLeftNotAtEnds);
		}
		return sb.ToString();
	}


	public static string PrepareResource(string value)
	{
		return PrepareResourceWithUnassigned(value, false);
	}


	public static string PrepareResourceWithUnassigned(string value, bool allowUnassigned)
	{
		if (value == null)
			throw new NullReferenceException();

		StringBuilder sb = new StringBuilder(value);

		if (!allowUnassigned)
		{
			if (ContainsAnyInRanges(sb, StringPrepTables.Unassigned))
				throw new StringResources(StringResources.UnassignedCodePoint);
		}

		// Unlike the other two profiles, no CaseFoldChars mapping is done, so those characters reach the
		// checks unchanged.
		RemoveChars(sb, StringPrepTables.MappedToNothing);

		sb = new StringBuilder(KoreanSortKeyBuilder.Normalize(sb.ToString()));
		if (ContainsAny(sb, StringPrepTables.NonAsciiSpaces) ||
			ContainsAnyInRanges(sb, StringPrepTables.AsciiControls) ||
			ContainsAnyInRanges(sb, StringPrepTables.NonAsciiControls) ||
			ContainsAnyInRanges(sb, StringPrepTables.PrivateUse) ||
			ContainsAnyInRanges(sb, StringPrepTables.NonCharacters) ||
			ContainsAnyInRanges(sb, StringPrepTables.Surrogates) ||
			ContainsAnyInRanges(sb, StringPrepTables.NotForPlainText) ||
			ContainsAnyInRanges(sb, StringPrepTables.NotForCanonical) ||
			ContainsAnyInRanges(sb, StringPrepTables.DisplayChanging))
			throw new StringResources(StringResources.ProhibitedCharacter);

		// If a string contains any RandAL character, the string MUST NOT contain any LCat character.
		bool containsR_ALCat = ContainsAnyInRanges(sb, StringPrepTables.RandALCat);
		bool containsLCat = ContainsAnyInRanges(sb, StringPrepTables.LCat);
		if (containsR_ALCat && containsLCat)
			throw new StringResources(StringResources.MixedDirections);

		// If a string contains any RandALCat character, an RandALCat character MUST be the first character of the
		// string, and an RandALCat character MUST be the last character of the string.
		if (containsR_ALCat)
		{
			if (!IsInRanges(sb[0], StringPrepTables.RandALCat) || !IsInRanges(sb[sb.Length - 1], StringPrepTables.RandALCat))
				throw new StringResources(StringResources.RightToLeftNotAtEnds);
		}
		return sb.ToString();
	}

	public static string PrepareNormalizedKC(string value)
	{
		// There is no null check; a null value gives an empty builder, so null yields an empty
		// string.
		StringBuilder sb = new StringBuilder(value);

		// Mapping runs before removal here, the reverse of the other profiles, so MappedToNothing
		// characters brought in by a NonAsciiSpaceMappings replacement are removed too.
		MapChars(sb, StringPrepTables.NonAsciiSpaces, StringPrepTables.NonAsciiSpaceMappings);
		RemoveChars(sb, StringPrepTables.MappedToNothing);

		if (ContainsAny(sb, StringPrepTables.NonAsciiSpaces) ||
			ContainsAnyInRanges(sb, StringPrepTables.AsciiControls) ||
			ContainsAnyInRanges(sb, StringPrepTables.NonAsciiControls) ||
			ContainsAnyInRanges(sb, StringPrepTables.PrivateUse) ||
			ContainsAnyInRanges(sb, StringPrepTables.NonCharacters) ||
			ContainsAnyInRanges(sb, StringPrepTables.Surrogates) ||
			ContainsAnyInRanges(sb, StringPrepTables.NotForPlainText) ||
			ContainsAnyInRanges(sb, StringPrepTables.NotForCanonical) ||
			ContainsAnyInRanges(sb, StringPrepTables.DisplayChanging))
			throw new StringResources(StringResources.ProhibitedCharacter);

		string result = sb.ToString();
		// FormKC is applied after the checks, to the text they accepted.
		return result.Normalize(NormalizationForm.FormKC);
	}

	#region Helper Methods
	/// <summary>
	/// Stops at the first match; the worst case costs chars.Length × builder length comparisons.
	/// </summary>
	internal static bool ContainsAny(StringBuilder stringBuilder, char[] chars)
	{
		for (int j = 0; j < chars.Length; j++)
		{
			char curChar = chars[j];
			for (int i = 0; i < stringBuilder.Length; i++)
			{
				if (curChar == stringBuilder[i])
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Each entry is either one exact character or an inclusive [from, to] pair; entries of any
	/// other length are skipped. Example: {'0','9'} matches any ASCII digit.
	/// </summary>
	internal static bool ContainsAnyInRanges(StringBuilder stringBuilder, char[][] chars)
	{
		foreach(char[] d in chars) {
            if (1 == d.Length)
            {
				// One character, check exact
                char c = d[0];
                for (int i = 0; i < stringBuilder.Length; i++)
                {
                    if (c == stringBuilder[i])
                        return true;
                }
            }
            else if (2 == d.Length)
            {
				// Two characters, check the range it's from (included) to (included)
                char from = d[0];
                char to = d[1];

                for (int i = 0; i < stringBuilder.Length; i++)
                {
                    if (from <= stringBuilder[i] && to >= stringBuilder[i])
                        return true;
                }

            }
        }
		return false;
	}

    /// <summary>
    /// Same entry rules as ContainsAnyInRanges, applied to a single character.
    /// </summary>
    internal static bool IsInRanges(char chr, char[][] chars)
    {
        foreach (char[] d in chars)
        {
            if (1 == d.Length)
            {
                // One character, check exact
                if (chr == d[0])
                    return true;
            }
            else if (2 == d.Length)
            {
                // Two characters, check the range it's from (included) to (included)
                char from = d[0];
                char to = d[1];

                    if (from <= chr && to >= chr)
                        return true;
            }
        }
        return false;
    }

	internal static void RemoveChars(StringBuilder stringBuilder, char[] chars)
	{
		foreach (char charToRemove in chars)
		{
			int i = 0;
			while (i < stringBuilder.Length)
			{
				// i advances only when nothing was removed, because Remove shifts the next
				// character into slot i. Example: removing 'a' from "aab" checks index 0 three
				// times and yields "b".
				if (charToRemove == stringBuilder[i])
					stringBuilder.Remove(i, 1);
				else
					++i;
			}
		}
	}

	/// <summary>
	/// Same entry rules as ContainsAnyInRanges; each entry scans the whole builder once.
	/// </summary>
	internal static void RemoveRanges(StringBuilder stringBuilder, char[][] chars)
	{
		foreach (char[] c in chars)
		{
			if (1 == c.Length)
			{
				char charToReplace = c[0];
				int i = 0;
				while (i < stringBuilder.Length)
				{
					if (charToReplace == stringBuilder[i])
						stringBuilder.Remove(i, 1);
					else
						++i;
				}
			}
			else if (2 == c.Length)
			{
				char from = c[0];
				char to = c[1];
				// Two characters, check the range it's from (included) to (included)
				int i = 0;
				while (i < stringBuilder.Length)
				{
					if (from <= stringBuilder[i] && to >= stringBuilder[i])
						stringBuilder.Remove(i, 1);
					else
						++i;
				}
			}
		}
	}

	/// <summary>
	/// charsToRemove and replaceWith are parallel: replaceWith[k] replaces charsToRemove[k], and a
	/// null entry just deletes it. Entries run in order, so a later entry can rewrite text inserted
	/// by an earlier one.
	/// </summary>
	internal static void MapChars(StringBuilder stringBuilder, char[] charsToRemove, string[] replaceWith)
	{
		for (int k = 0; k < charsToRemove.Length; k++)
		{
			char charToRemove = charsToRemove[k];
			int i = 0;
			while (i < stringBuilder.Length)
			{
				if (charToRemove == stringBuilder[i])
				{
					stringBuilder.Remove(i, 1);

					if (replaceWith[k] != null)
					{
						stringBuilder.Insert(i, replaceWith[k]);
						// Leaves i on the last inserted character, which is compared again with
						// the same source char. Example: mapping 'x' to "ab" in "xy" gives "aby"
						// with i = 1.
						i += replaceWith[k].Length - 1;
					}
				}
				else
					++i;
			}
		}
	}
	#endregion
}
