// Stand-in for the library's hidden-string table. The library names its element names,
// namespaces, attribute names and messages by numeric ids; this stand-in resolves every id to
// "s" followed by the id, so the library speaks a placeholder dialect that is consistent with
// itself. It decodes nothing.
using System.Globalization;

internal static class StringLookup
{
	public static string ResolveString(int id) { return StringTable.GetString(id); }
	public static string smethod_1(int id) { return StringTable.GetString(id); }
	public static string Get(int id) { return StringTable.GetString(id); }
	public static string GetString(int id) { return StringTable.GetString(id); }
}

internal static partial class StringTable
{
	public static string GetString(int id) { return Lookup(id); }
	public static string smethod_1(int id) { return Lookup(id); }

	private static string Lookup(int id)
	{
		return "s" + id.ToString(CultureInfo.InvariantCulture);
	}
}
