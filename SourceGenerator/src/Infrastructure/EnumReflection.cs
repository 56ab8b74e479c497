/*
 * Finds an enum member by the text of its [Description] attribute, e.g. the link type named in a
 * section marker such as {%name@Lprogramm%}.
 */
using System.ComponentModel;
using System.Reflection;

namespace SourceGenerator.Infrastructure;

internal static class EnumReflection
{
    /// <summary>
    /// True when a member of TEnum carries a Description equal (ordinal) to description; the member
    /// is returned in value. Members without a Description never match.
    /// </summary>
    internal static bool TryGetEnumByDescription<TEnum>(string description, out TEnum value) where TEnum : struct, Enum
    {
        foreach (var field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            if (field.GetCustomAttribute<DescriptionAttribute>()?.Description == description)
            {
                value = (TEnum)field.GetValue(null)!;
                return true;
            }
        }

        value = default;
        return false;
    }
}
