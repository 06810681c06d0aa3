using System;
using System.Text;

/// <summary>
/// Normalizes text in three passes. Hangul syllables and mapped characters are expanded first,
/// combining marks are then ordered by weight, and finally adjacent pairs are recomposed. The
/// passes must run in this order, because composition relies on marks already being sorted.
/// </summary>
internal sealed class KoreanSortKeyBuilder
{
    /// The number of syllables sharing each choseong.
    internal static readonly int SyllablesPerInitial = 588;

    /// The number of precomposed Hangul syllables.
    internal static readonly int HangulSyllableCount = 19 * KoreanSortKeyBuilder.SyllablesPerInitial;

    /// <summary>Normalizes a string by decomposition, canonical ordering and composition.</summary>
    /// <param name="str">The string to be normalized.</param>
    /// <returns>The normalized string.</returns>
    public static string Normalize(string str)
    {
        // Decompose Hangul letters
        StringBuilder stringBuilder = new StringBuilder();
        for (int index = 0; index < str.Length; ++index)
        {
            Char ch = str[index];
            // This range is 11184 code points, but only 11172 (19 * 588) are syllables. The last
            // 12 reach DecomposeSyllable and come back unchanged.
            if (ch >= 44032 && ch <= 55215)
            {
                // Hangul letter
                stringBuilder.Append(KoreanSortKeyBuilder.DecomposeSyllable(ch));
            }
            else
            {
                // Non-Hangul letter
                int decomposed = KoreanSortKeyBuilder.FindMapping(ch);
                // FindMapping returns an index into StringTable.Strings, or -1 when the character
                // has no mapping.
                if (decomposed == -1)
                {
                    stringBuilder.Append(ch);
                }
                else
                {
                    stringBuilder.Append(StringTable.Strings[decomposed]);
                }
            }
        }

        // Canonical ordering
        KoreanSortKeyBuilder.SortCombiningMarks(stringBuilder);

        // Composition
        int lastWeight = 0;
        // The first character is treated as a starter even if its weight is nonzero.
        int starterPos = 0;
        int i;
        for (i = 0; i < stringBuilder.Length; ++i)
        {
            int weight = KoreanSortKeyBuilder.GetWeight(stringBuilder[i]);
        
            if (i > 0)
            {
                // After canonical ordering, a character is blocked from the starter unless the
                // previous character is the starter itself (weight 0, e.g. L+V or LV+T jamo) or has a
                // smaller weight than it; a starter after a mark is blocked.
                if (lastWeight == 0 || lastWeight < weight)
                {
                    // Try to compose with the first code point(Stater)
                    Char first = stringBuilder[starterPos];
                    Char second = stringBuilder[i];
                    int composite = KoreanSortKeyBuilder.ComposePair(first, second);
                    if (composite != -1)
                    {
                        // Replace the starter with the composition result
                        stringBuilder[starterPos] = (Char)composite;
                        // And remove the composed character
                        stringBuilder.Remove(i, 1);
                        // Stepping back lets the loop's increment revisit index i, which now holds
                        // the character after the removed one.
                        --i;
                        if (i == starterPos)
                        {
                            lastWeight = 0;
                            continue;
                        }
                        lastWeight = KoreanSortKeyBuilder.GetWeight(stringBuilder[i - 1]);
                        continue;
                    }
                }
            }

            // Only weight-0 characters become the new composition target.
            if (weight == 0)
                starterPos = i;

            lastWeight = weight;
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// ConstantTable.Values holds sorted (character, index) pairs side by side. This is a binary
    /// search over the pairs. It returns -1 when the character is absent.
    /// </summary>
    internal static int FindMapping(char ch)
    {
        int low = 0;
        int high = ConstantTable.Values.Length / 2;

        while (true)
        {
            int middle = (low + high) / 2;
            int character = ConstantTable.Values[middle * 2];
            if (ch == character) 
                return ConstantTable.Values[middle * 2 + 1];

            if (middle == low)
                break;

            if (ch > character)
                low = middle;
            else
                high = middle;
        }

        return -1;
    }

    /// <summary>
    /// Two-level lookup: the high byte picks a page and the low byte an entry. A page of -1 means
    /// every character in that block has weight 0.
    /// </summary>
    internal static int GetWeight(char ch)
    {
        int index1 = ch >> 8;
        int index2 = ch & 0xff;

        int page = LookupTablePair.Vector[index1];
        if (page > -1) return LookupTablePair.Grid[page, index2];
        return 0;
    }

    /// <summary>
    /// Repeats passes until one makes no swap. A character only moves left past characters of
    /// greater weight. Weight-0 characters therefore never move, and marks never cross them, and
    /// equal weights keep their order.
    /// </summary>
    internal static void SortCombiningMarks(StringBuilder builder)
    {
        bool end = false;
        while (!end)
        {
            end = true;
            int cur = 0;
            if (builder.Length > 0)
                cur = KoreanSortKeyBuilder.GetWeight(builder[0]);

            for (int outer = 0; outer < builder.Length - 1; ++outer)
            {
                int next = KoreanSortKeyBuilder.GetWeight(builder[outer + 1]);
                if (next != 0 && cur > next)
                {
                    for (int inner = outer + 1; inner > 0; --inner)
                    {
                        if (KoreanSortKeyBuilder.GetWeight(builder[inner - 1]) <= next)
                            break;

                        Char ch = builder[inner];

                        builder[inner] = builder[inner - 1];
                        builder[inner - 1] = ch;

                        end = false;
                    }

                    // The moved mark's weight is smaller, so the larger weight carries on as the
                    // comparison base.
                    next = cur;
                }
                cur = next;
            }
        }
    }

    /// <summary>
    /// Same two-level layout as GetWeight, but with a row bound check. It returns -1 for unmapped
    /// characters.
    /// </summary>
    internal static int GetComposeIndex(char ch)
    {
        int index1 = ch >> 8;
        if (index1 >= LookupTables.IntRows.Length) return -1;
        int page = LookupTables.IntRows[index1];
        if (page == -1) return -1;
        int offset = ch & 0xff;
        return LookupTables.IntGrid[page, offset];
    }

    internal static int ComposePair(char first, char second)
    {
        // 1. check to see if two current characters are L and V, or LV and T
        int comp = KoreanSortKeyBuilder.ComposeJamo(first, second);
        if (comp != -1)
        {
            return comp;
        }

        // 2. check to see if a combining relationship is defined in the BMP 
        int index1 = KoreanSortKeyBuilder.GetComposeIndex(first);
        // Indices in this band name a first character with exactly one partner, stored in
        // CharGridA as (second, result).
        if (index1 >= LookupTables.BaseValue && index1 < LookupTables.MaxValue)
        {
            if (second == LookupTables.CharGridA[index1 - LookupTables.BaseValue, 0])
                return LookupTables.CharGridA[index1 - LookupTables.BaseValue, 1];
            else
                return -1;
        }

        // 3. check to see if a combining relationship is defined in surrogates
        int index2 = KoreanSortKeyBuilder.GetComposeIndex(second);
        if (index2 >= LookupTables.MaxValue)
        {
            if (first == LookupTables.CharGridB[index2 - LookupTables.MaxValue, 0])
                return LookupTables.CharGridB[index2 - LookupTables.MaxValue, 1];
            else
                return -1;
        }

        // Indices below SizeLimit select a row for the first character, and indices from SizeLimit
        // up to BaseValue select a column for the second. A 0 cell means no composite.
        if (index1 >= 0 && index1 < LookupTables.SizeLimit && index2 >= LookupTables.SizeLimit && index2 < LookupTables.BaseValue)
        {
            Char[] arr = LookupTables.CharRows[index1];
            if (index2 - LookupTables.SizeLimit < arr.Length)
            {
                Char ch = arr[index2 - LookupTables.SizeLimit];
                if (ch == 0) return -1;
                return ch;
            }
        }

        return -1;
    }

    /// <summary>Decomposes a Hangul syllable into its jamo.</summary>
    /// <param name="ch">The character to be decomposed.</param>
    /// <returns>The jamo, or the character itself if it is not a Hangul syllable.</returns>
    internal static string DecomposeSyllable(char ch)
    {
        // Hangul Decomposition by using algorithmic formula
        int sindex = ch - 44032;
        if (sindex < 0 || sindex >= KoreanSortKeyBuilder.HangulSyllableCount) return ch.ToString();

        StringBuilder sb = new StringBuilder();
        // Example: code point 44632 gives sindex 600. That yields l = 4352 + 600/588 = 4353, v =
        // 4449 + (600 % 588)/28 = 4449 and t = 4519 + 600 % 28 = 4531.
        int l = 4352 + sindex / KoreanSortKeyBuilder.SyllablesPerInitial;
        int v = 4449 + sindex % KoreanSortKeyBuilder.SyllablesPerInitial / 28;
        int t = 4519 + sindex % 28;
        sb.Append((char)l);
        sb.Append((char)v);
        if (t != 4519)
            sb.Append((char)t);
        return sb.ToString();
    }

    internal static int ComposeJamo(char first, char second)
    {
        // 1. check L and V
        int l = first - 4352;
        if (0 <= l && l < 19)    // check validity of L
        {
            int v = second - 4449;
            if (0 <= v && v < 21) // check V
            {
                // Example: l = 1, v = 0 gives 44032 + 21 * 28 = 44620, a syllable with no trailing
                // part.
                return (44032 + (l * 21 + v) * 28);
            }
        }

        // 2. check LV and T
        int sindex = first - 44032;
        // sindex % 28 == 0 means the syllable has no trailing consonant yet, so one may be added.
        if (0 <= sindex && sindex < KoreanSortKeyBuilder.HangulSyllableCount && (sindex % 28) == 0)
        {
            int t = second - 4519;
            if (0 < t && t < 28)
                return first + t;
        }

        return -1;
    }
}
