/*
 * Looks up enum members by reflection and caches their names and values per enum type in static
 * dictionaries, so each type is reflected only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

internal static class EnumParser
{
	private static Dictionary<Type, string[]> namesCache = new Dictionary<Type, string[]>();

	private static Dictionary<Type, Array> valuesCache = new Dictionary<Type, Array>();

	public static T ParseByName<T>(string name) where T : struct, IConvertible
	{
		IEnumerable<T> values = GetValues<T>().Cast<T>();
		foreach (T item in values)
		{
			if (name.Equals(EnumNameConverter.GetDisplayName(item)))
			{
				return item;
			}
		}
		// When no member's display name matches, -1 is returned; the boxed int unboxes to T only
		// when T is backed by int.
		return (T)(object)(-1);
	}

	public static string[] GetNames<T>() where T : struct, IConvertible
	{
		Type enumType = typeof(T);
		if (namesCache.ContainsKey(enumType))
		{
			return namesCache[enumType];
		}
		// Only literal fields are kept, so the result holds just the enum's member names.
		string[] names = enumType.GetFields(BindingFlags.Static | BindingFlags.Public).Where(IsLiteralField<T>).Select(GetFieldName<T>)
			.ToArray();
		if (!namesCache.ContainsKey(enumType))
		{
			namesCache.Add(enumType, names);
		}
		return names;
	}

	public static Array GetValues<T>() where T : struct, IConvertible
	{
		Type enumType = typeof(T);
		if (valuesCache.ContainsKey(enumType))
		{
			return valuesCache[enumType];
		}
		List<int> list = new List<int>();
		FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
		foreach (FieldInfo fieldInfo in fields)
		{
			// Each value is found by parsing the field's own name and is then unboxed as int,
			// which succeeds only for int-backed enums.
			list.Add((int)Enum.Parse(enumType, fieldInfo.Name));
		}
		int[] values = list.ToArray();
		if (!valuesCache.ContainsKey(enumType))
		{
			valuesCache.Add(enumType, values);
		}
		return values;
	}

	private static bool IsLiteralField<T>(FieldInfo field) where T : struct, IConvertible
	{
		return field.IsLiteral;
	}

	private static string GetFieldName<T>(FieldInfo field) where T : struct, IConvertible
	{
		return field.Name;
	}
}
