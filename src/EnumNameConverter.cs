using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Matrix.Attributes;

/// <summary>
/// Extension helpers that read attributes off reflected members and enum fields. Display names are
/// cached per fully qualified enum member.
/// </summary>
internal static class EnumNameConverter
{
    /// <summary>
    /// Keyed by the "Namespace.Type.Member" string from GetQualifiedName, so same-named members of
    /// different enums never share an entry.
    /// </summary>
    private static Dictionary<string, string> namedEnumValueCache = new Dictionary<string, string>();

    /// <summary>
    /// Returns false only when Remove throws; a key that is absent still gives true.
    /// </summary>
    internal static bool TryRemove<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key)
    {
        try
        {
            dic.Remove(key);
            return true;
        }
        catch
        {
        }

        return false;
    }

    internal static IEnumerable<T> GetMethodAttributes<T>(this MethodInfo methodInfo, bool inherit) 
        where T : Attribute
    {
        object[] attributes = methodInfo.GetCustomAttributes(typeof(T), inherit);
        return attributes.Cast<T>();
    }

    internal static IEnumerable<T> GetMemberAttributes<T>(this MemberInfo memberInfo, bool inherit)
        where T : Attribute
    {
        object[] attributes = memberInfo.GetCustomAttributes(typeof(T), inherit);
        return attributes.Cast<T>();
    }

    internal static T GetAssemblyAttribute<T>(this Assembly assembly, bool inherit)
        where T : Attribute
    {
        return assembly.GetCustomAttributes(typeof(T), inherit).OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// Returns a string value for a particular enum value.
    /// </summary>
    private static string GetQualifiedName<T>(this T value)
        where T : struct, IConvertible                        
    {
        // The constraint admits int and other convertible structs, so enums are checked at run
        // time.
        if (!typeof(T).IsEnum)
            throw new ArgumentException("Type must be an enum.");

        Type type = typeof(T);

        // A member A of enum E in namespace N gives "N.E.A".
        return string.Format("{0}.{1}.{2}", type.Namespace, type.Name, Enum.GetName(type, value));        
    }

    /// <summary>
    /// Returns the string value of a particular enum value.
    /// </summary>
    internal static string GetStringValue<T>(this T value)
        where T : struct, IConvertible                        
    {
        // Precondition: value must be a single defined member; otherwise GetMember finds no field
        // and memInfo[0] throws.
        MemberInfo[] memInfo = value.GetType().GetMember(value.ToString());
        object[] attributes = memInfo[0].GetCustomAttributes(typeof(StringValueAttribute), false);
        return attributes.Length > 0 ? ((StringValueAttribute)attributes[0]).GetValue() : value.ToString();
    }

    /// <summary>
    /// Returns the name of a particular enum value.
    /// </summary>
    internal static string GetDisplayName<T>(this T value)
        where T : struct, IConvertible
    {
        // A cache hit skips the reflection below.
        string key = GetQualifiedName<T>(value);
        if (namedEnumValueCache.ContainsKey(key))
            return namedEnumValueCache[key];

        MemberInfo[] memInfo = value.GetType().GetMember(value.ToString());
        object[] attributes = memInfo[0].GetCustomAttributes(typeof(NameAttribute), false);
        string name = attributes.Length > 0 ? ((NameAttribute)attributes[0]).Name : value.ToString();

        // Checked again so that an entry already present never makes Add throw.
        if (!namedEnumValueCache.ContainsKey(key))
            namedEnumValueCache.Add(key, name);

        return name;
    }

    internal static int GetIntValue<T>(this T value)
        where T : struct 
    {
        MemberInfo[] memInfo = value.GetType().GetMember(value.ToString());
        object[] attributes = memInfo[0].GetCustomAttributes(typeof(IntValueAttribute), false);
        // -1 means the field has no IntValueAttribute, so a real value of -1 cannot be told apart
        // from a missing one.
        return attributes.Length > 0 ? ((IntValueAttribute)attributes[0]).GetValue() : -1;
    }

    internal static string GetEnumStringValue(this FileTransferErrorCode errorCode)
    {
        return GetStringValue<FileTransferErrorCode>(errorCode);
    }

    internal static int GetEnumIntValue(this FileTransferErrorCode errorCode)
    {
        return GetIntValue<FileTransferErrorCode>(errorCode);
    }        

    internal static string GetHashName(this Matrix.Crypt.Hash.HashAlgorithms hashAlgo)
    {
        return GetDisplayName<Matrix.Crypt.Hash.HashAlgorithms>(hashAlgo);
    }

}
