/// <summary>
/// Separators of the texts the library hashes.
/// </summary>
internal static class Delimiter
{
    /// <summary>
    /// The separator after each item of an entity capabilities string.
    /// </summary>
    internal const string Lt = "<";
}
