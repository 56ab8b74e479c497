/*
 * Decides whether two device configuration snapshots are identical. It walks from the device
 * identity fields through the algorithm descriptor into the catalogue tree, down to each
 * parameter's device and prepared values. Every level returns false at the first difference, so
 * the walk stops early. Lists are matched by position, not by name. How values are compared
 * depends on the parameter's runtime type, and for string-based and ranged parameters empty text
 * and null count as the same.
 */
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Domain;

public static class ParameterComparer
{
    /// <summary>
    /// Equal only when all four descriptor strings match exactly under ordinal string equality, so
    /// a difference in Version alone makes otherwise identical algorithms unequal.
    /// </summary>
    public static bool CompareAlgorithms
        (DeviceAlgorithm a1, DeviceAlgorithm a2) =>
        a1.Name == a2.Name && a1.Group == a2.Group && a1.Number == a2.Number && a1.Version == a2.Version;

    /// <summary>
    /// Checks the cheap identity fields first, then the algorithm, then the catalogue lists.
    /// Catalogues are paired by index, so the same catalogues in a different order compare as
    /// unequal.
    /// </summary>
    public static bool CompareParameters(DeviceParameters p1, DeviceParameters p2)
    {
        if (p1.DeviceName != p2.DeviceName)
            return false;
        if (p1.FirmwareVersion != p2.FirmwareVersion)
            return false;
        if (p1.SerialNumber != p2.SerialNumber)
            return false;
        if (p1.HasPassword != p2.HasPassword)
            return false;
        if (p1.DeviceId != p2.DeviceId)
            return false;

        if (!CompareAlgorithms(p1.Algorithm, p2.Algorithm))
            return false;

        if (p1.Catalogues.Count != p2.Catalogues.Count)
            return false;
        for (var i = 0; i < p1.Catalogues.Count; i++)
        {
            if (!CompareCatalogues(p1.Catalogues[i], p2.Catalogues[i]))
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// Recurses into child catalogues before looking at this catalogue's own parameters, so a
    /// difference deep in the tree is found before a parameter difference at this level. Both lists
    /// must have equal counts and match element by element.
    /// </summary>
    public static bool CompareCatalogues(ParameterCatalogue c1, ParameterCatalogue c2)
    {
        if (c1.Name != c2.Name)
            return false;
        if (c1.AccessRights != c2.AccessRights)
            return false;
        if (c1.Children.Count != c2.Children.Count)
            return false;
        for (var i = 0; i < c1.Children.Count; i++)
        {
            if (!CompareCatalogues(c1.Children[i], c2.Children[i]))
                return false;
        }
        
        if (c1.Parameters.Count != c2.Parameters.Count)
            return false;
        for (var i = 0; i < c1.Parameters.Count; i++)
        {
            if (!CompareParametersValues(c1.Parameters[i], c2.Parameters[i]))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Both parameters must share one runtime type, and once that holds p1 alone picks the
    /// comparison rule. The value read from the device and the value prepared for writing must both
    /// match, so a pending unwritten edit makes otherwise equal parameters differ.
    /// </summary>
    public static bool CompareParametersValues(Parameter p1, Parameter p2)
    {
        if (p1.GetType() != p2.GetType())
            return false;

        if (!CompareValues(p1.DeviceValue, p2.DeviceValue, p1))
            return false;

        if (!CompareValues(p1.PreparedValue, p2.PreparedValue, p1))
            return false;

        return true;
    }

    /// <summary>
    /// Nulls are settled here before the type switch, so the helpers below always receive two
    /// non-null values from this path.
    /// </summary>
    public static bool CompareValues(object? value1, object? value2, Parameter parameter)
    {
        if (value1 is null && value2 is null)
            return true;
        // Exactly one side is null. For string-based and ranged parameters the other side still
        // counts as equal if its text is empty: null against "" gives true, while null against "5"
        // gives false. Every other type treats a lone null as a difference.
        if (value1 is null || value2 is null)
        {
            if (parameter is StringBasedParameter ||
                parameter is RangedParameter)
            {
                var str1 = value1?.ToString() ?? string.Empty;
                var str2 = value2?.ToString() ?? string.Empty;
                return string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2);
            }

            return false;
        }

        // Types not listed fall back to object.Equals, so boxed values must share both type and
        // value; for example, boxed int 5 and boxed long 5 are unequal.
        return parameter switch
        {
            StringBasedParameter => CompareStrings(value1, value2),
            RangedParameter => CompareRangedValues(value1, value2),
            BoolParameter => CompareBools(value1, value2),
            EnumParameter => CompareEnumOptions(value1, value2),
            _ => object.Equals(value1, value2)
        };
    }

    /// <summary>
    /// Compares text ordinally, so differences in case count. An empty string and a null ToString
    /// result are treated as equal.
    /// </summary>
    private static bool CompareStrings(object? value1, object? value2)
    {
        var str1 = value1?.ToString() ?? string.Empty;
        var str2 = value2?.ToString() ?? string.Empty;

        if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
            return true;

        return string.Equals(str1, str2, StringComparison.Ordinal);
    }

    /// <summary>
    /// Ranged values are compared only by their ToString text, so a boxed int 5 and the string "5"
    /// both give "5" and are equal despite their different types.
    /// </summary>
    private static bool CompareRangedValues(object? value1, object? value2)
    {
        var str1 = value1?.ToString();
        var str2 = value2?.ToString();

        if (str1 is null && str2 is null)
            return true;
        if (str1 is null || str2 is null)
            return false;

        return string.Equals(str1, str2, StringComparison.Ordinal);
    }

    /// <summary>
    /// Convert.ToBoolean accepts bools, numbers and strings such as "True", so true and 1 compare
    /// equal; a string it cannot parse throws FormatException.
    /// </summary>
    private static bool CompareBools(object? value1, object? value2)
    {
        if (value1 is null && value2 is null)
            return true;
        if (value1 is null || value2 is null)
            return false;

        return Convert.ToBoolean(value1) == Convert.ToBoolean(value2);
    }

    /// <summary>
    /// EnumOption values match by their Value alone, ignoring any other fields; mixed or non-option
    /// values fall back to object.Equals.
    /// </summary>
    private static bool CompareEnumOptions(object? value1, object? value2)
    {
        if (value1 is null && value2 is null)
            return true;
        if (value1 is null || value2 is null)
            return false;

        if (value1 is EnumOption enumOpt1 && value2 is EnumOption enumOpt2)
            return enumOpt1.Value == enumOpt2.Value;

        return object.Equals(value1, value2);
    }
}
