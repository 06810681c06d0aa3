/// <summary>
/// Compares byte arrays by their contents.
/// </summary>
internal static class ByteArrayComparer
{
    public static bool AreEqual(byte[] a, byte[] b)
    {
        if (a == null || b == null || a.Length != b.Length)
            return a == b;
        for (int i = 0; i < a.Length; i++)
            if (a[i] != b[i])
                return false;
        return true;
    }
}
