/*
 * What the parameter tree editor does with the values of one parameter: shows its device, prepared
 * and default values as text, checks text typed for it (IP addresses and subnet masks, integers and
 * fractions within the parameter's range) and stores it as the parameter's prepared value, clears
 * the prepared value, and takes the device values of a read configuration into the editor's
 * parameters (matched by Modbus address and name, kind by kind).
 */
using System.Globalization;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.ViewModels;

/// <summary>
/// The switches below test kinds from top to bottom and the first match wins. This is why
/// IpAddressParameter, UnsignedParameter and SignedParameter come before the generic
/// RangedParameter cases in SetPrepared.
/// </summary>
internal static class ParameterValues
{
    /// <summary>
    /// Only ReadWriteAccess counts as writable; every other access right gives false.
    /// </summary>
    public static bool IsWritable(Parameter parameter) => parameter.AccessRights == AccessRights.ReadWriteAccess;

    public static string DeviceText(Parameter parameter) => Format(parameter, parameter.DeviceValue);

    public static string PreparedText(Parameter parameter) => Format(parameter, parameter.PreparedValue);

    /// <summary>
    /// Each default is read through the matched kind's own DefaultValue; a kind that none of these
    /// cases matches gets an empty text.
    /// </summary>
    public static string DefaultText(Parameter parameter) => parameter switch
    {
        RangedParameter<ulong?> p => Format(p, p.DefaultValue),
        RangedParameter<long?> p => Format(p, p.DefaultValue),
        RangedParameter<double?> p => Format(p, p.DefaultValue),
        RangedParameter<string?> p => Format(p, p.DefaultValue),
        StringBasedParameter p => Format(p, p.DefaultValue),
        BoolParameter p => Format(p, p.DefaultValue),
        EnumParameter p => Format(p, p.DefaultValue),
        _ => string.Empty
    };

    /// <summary>
    /// "min … max" of a ranged parameter, empty for the others.
    /// </summary>
    public static string RangeText(Parameter parameter) => parameter switch
    {
        RangedParameter<ulong?> p => $"{Format(p, p.MinValue)} … {Format(p, p.MaxValue)}",
        RangedParameter<long?> p => $"{Format(p, p.MinValue)} … {Format(p, p.MaxValue)}",
        RangedParameter<double?> p => $"{Format(p, p.MinValue)} … {Format(p, p.MaxValue)}",
        RangedParameter<string?> p when p.MinValue is not null || p.MaxValue is not null => $"{p.MinValue} … {p.MaxValue}",
        _ => string.Empty
    };

    /// <summary>
    /// Null gives an empty text. A long on an enum parameter shows the label of the option with
    /// that value, falling back to the bare number, so 3 with no option 3 gives "3". Numbers use
    /// the invariant culture, so 1.5 is "1.5" and never "1,5", and booleans give lowercase "true"
    /// or "false".
    /// </summary>
    public static string Format(Parameter parameter, object? value) => value switch
    {
        null => string.Empty,
        long number when parameter is EnumParameter e => e.Options.FirstOrDefault(o => o.Value == number)?.Label ?? number.ToString(CultureInfo.InvariantCulture),
        double number => number.ToString(CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        bool flag => flag ? "true" : "false",
        _ => value.ToString() ?? string.Empty
    };

    /// <summary>
    /// Checks the text for the parameter's kind and, when it passes, makes it the prepared value.
    /// Enum and bool parameters take their values through SetPrepared(EnumParameter/BoolParameter).
    /// </summary>
    public static ParameterValidationResult SetPrepared(Parameter parameter, string? text, IValidationService validation)
    {
        var name = parameter.Name;
        // Surrounding spaces are dropped before any check, and this trimmed text is what the IP
        // and ranged-string kinds store; null stays null, which CheckRange treats as empty input.
        var input = text?.Trim();
        switch (parameter)
        {
            case IpAddressParameter p:
            {
                // The prepared value changes only on success, so a failed entry leaves the
                // previous prepared value in place.
                var result = IsSubnetMask(p) ? validation.ValidateSubnetMask(input, name) : validation.ValidateIpAddress(input, name);
                if (result.IsSuccess)
                    p.PreparedValue = input;
                return result;
            }
            case UnsignedParameter p:
            {
                // A missing bound takes the whole ulong range on that side. When max fits in an
                // int, the shared integer validator is used, so a range of 0 to 65535 goes there.
                // A missing max becomes ulong.MaxValue and goes to CheckRange, which parses with
                // NumberStyles.None, so only plain digits pass.
                var min = p.MinValue ?? ulong.MinValue;
                var max = p.MaxValue ?? ulong.MaxValue;
                var result = max <= int.MaxValue
                    ? validation.ValidateIntegerValue(input, (int)min, (int)max, name)
                    : CheckRange(input, name, min, max, s => ulong.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out var v) ? v : null);
                if (result.IsSuccess)
                    p.PreparedValue = Convert.ToUInt64(result.ParsedValue, CultureInfo.InvariantCulture);
                return result;
            }
            case SignedParameter p:
            {
                var min = p.MinValue ?? long.MinValue;
                var max = p.MaxValue ?? long.MaxValue;
                // The validator is used only when both bounds fit in an int, as with -40 to 125. A
                // missing min becomes long.MinValue and goes to CheckRange, where a leading "+" or
                // "-" is accepted.
                var result = min >= int.MinValue && max <= int.MaxValue
                    ? validation.ValidateIntegerValue(input, (int)min, (int)max, name)
                    : CheckRange(input, name, min, max, s => long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var v) ? v : null);
                if (result.IsSuccess)
                    p.PreparedValue = Convert.ToInt64(result.ParsedValue, CultureInfo.InvariantCulture);
                return result;
            }
            case RangedParameter<double?> p:
            {
                // Fractions always go through CheckRange. NumberStyles.Float accepts forms such as
                // "1e3" but no thousands separators, and IsFinite turns infinity and NaN into a
                // format failure. Missing bounds widen to the largest finite negative and positive
                // doubles.
                var result = CheckRange(input, name, p.MinValue ?? double.MinValue, p.MaxValue ?? double.MaxValue,
                    s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && double.IsFinite(v) ? v : null);
                if (result.IsSuccess)
                    p.PreparedValue = (double)result.ParsedValue!;
                return result;
            }
            case RangedParameter<string?> p:
            {
                // Ranged strings only have to be non-empty; the bounds shown by RangeText are not
                // checked.
                if (string.IsNullOrEmpty(input))
                    return ParameterValidationResult.Fail(Message(ValidationMessages.EmptyInput, name));
                p.PreparedValue = input;
                return ParameterValidationResult.Success(input);
            }
            case StringBasedParameter p:
                // Plain string kinds take the text untrimmed and accept empty text, and null is
                // stored as an empty string.
                p.PreparedValue = text ?? string.Empty;
                return ParameterValidationResult.Success(p.PreparedValue);
            default:
                // Any other kind, enum and bool included, fails without changing the parameter.
                return ParameterValidationResult.Fail(Message(ValidationMessages.InvalidFormat, name));
        }
    }

    /// <summary>
    /// The three enum fields are set together because ClearPrepared and CommitPrepared read them as
    /// one set.
    /// </summary>
    public static void SetPrepared(EnumParameter parameter, EnumOption option)
    {
        parameter.PreparedValue = option.Value;
        parameter.PreparedOption = option;
        parameter.SelectedOption = option;
    }

    public static void SetPrepared(BoolParameter parameter, bool value) => parameter.PreparedValue = value;

    public static void ClearPrepared(Parameter parameter)
    {
        switch (parameter)
        {
            case RangedParameter<ulong?> p: p.PreparedValue = null; break;
            case RangedParameter<long?> p: p.PreparedValue = null; break;
            case RangedParameter<double?> p: p.PreparedValue = null; break;
            case RangedParameter<string?> p: p.PreparedValue = null; break;
            case StringBasedParameter p: p.PreparedValue = null; break;
            case BoolParameter p: p.PreparedValue = null; break;
            // Clearing an enum also returns the selection to the device's option, so the editor
            // shows the device value again.
            case EnumParameter p:
                p.PreparedValue = null;
                p.PreparedOption = null;
                p.SelectedOption = p.SelectedDeviceOption;
                break;
        }
    }

    /// <summary>
    /// After a successful write: the written values are now the device's, nothing stays prepared.
    /// </summary>
    public static void CommitPrepared(Parameter parameter)
    {
        // The prepared values are copied first and cleared afterwards; cleared first, they would
        // copy as null.
        switch (parameter)
        {
            case RangedParameter<ulong?> p: p.DeviceValue = p.PreparedValue; break;
            case RangedParameter<long?> p: p.DeviceValue = p.PreparedValue; break;
            case RangedParameter<double?> p: p.DeviceValue = p.PreparedValue; break;
            case RangedParameter<string?> p: p.DeviceValue = p.PreparedValue; break;
            case StringBasedParameter p: p.DeviceValue = p.PreparedValue; break;
            case BoolParameter p: p.DeviceValue = p.PreparedValue; break;
            case EnumParameter p:
                p.DeviceValue = p.PreparedValue;
                // ClearPrepared then sets SelectedOption from this, so the selection lands on the
                // just-written option.
                p.SelectedDeviceOption = p.PreparedOption;
                break;
        }

        ClearPrepared(parameter);
    }

    /// <summary>
    /// Takes the device values of read parameters into the editor's parameters (only the given
    /// ones when a list is given). Returns how many parameters were updated.
    /// </summary>
    public static int ApplyDeviceValues(DeviceParameters target, DeviceParameters read, IReadOnlyCollection<Parameter>? only = null)
    {
        // Read parameters are keyed by Modbus address and name. For a repeated key the first one
        // read is kept, which keeps ToDictionary from throwing.
        var readValues = read.CollectParameters()
            .GroupBy(Key)
            .ToDictionary(group => group.Key, group => group.First());

        var updated = 0;
        // A given list replaces the walk over target; an empty list updates nothing and returns 0.
        foreach (var parameter in only ?? target.CollectParameters())
        {
            // A parameter is counted only when its key matches and the kinds agree; a key match
            // with different kinds leaves it unchanged and uncounted.
            if (readValues.TryGetValue(Key(parameter), out var source) && CopyDeviceValue(parameter, source))
                updated++;
        }

        return updated;
    }

    /// <summary>
    /// Two parameters at one address but with different names are different keys.
    /// </summary>
    private static (string, string) Key(Parameter parameter) => (parameter.ModbusInfo.Address, parameter.Name);

    private static bool CopyDeviceValue(Parameter to, Parameter from)
    {
        switch (to, from)
        {
            case (RangedParameter<ulong?> t, RangedParameter<ulong?> f): t.DeviceValue = f.DeviceValue; return true;
            case (RangedParameter<long?> t, RangedParameter<long?> f): t.DeviceValue = f.DeviceValue; return true;
            case (RangedParameter<double?> t, RangedParameter<double?> f): t.DeviceValue = f.DeviceValue; return true;
            case (RangedParameter<string?> t, RangedParameter<string?> f): t.DeviceValue = f.DeviceValue; return true;
            case (StringBasedParameter t, StringBasedParameter f): t.DeviceValue = f.DeviceValue; return true;
            case (BoolParameter t, BoolParameter f): t.DeviceValue = f.DeviceValue; return true;
            case (EnumParameter t, EnumParameter f):
                t.DeviceValue = f.DeviceValue;
                // The option is looked up among the target's own options by value, and it is null
                // when none matches. The selection follows the device only when nothing is
                // prepared, so a pending choice stays shown.
                t.SelectedDeviceOption = t.Options.FirstOrDefault(o => o.Value == f.DeviceValue);
                if (t.PreparedValue is null)
                    t.SelectedOption = t.SelectedDeviceOption;
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The device has no kind of its own for masks: an IP address parameter whose name speaks of a
    /// mask is checked as a subnet mask.
    /// </summary>
    private static bool IsSubnetMask(IpAddressParameter parameter) =>
        parameter.Name.Contains("mask", StringComparison.OrdinalIgnoreCase)
        || parameter.Name.Contains("маск", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The checks run in a fixed order: empty input, then parsing, then the inclusive range. With 1
    /// to 10, "" gives EmptyInput, "abc" gives InvalidFormatValue, "0" gives OutOfValueRange naming
    /// 1 and 10, and "10" succeeds with 10 boxed as T.
    /// </summary>
    private static ParameterValidationResult CheckRange<T>(string? input, string name, T min, T max, Func<string, T?> parse)
        where T : struct, IComparable<T>
    {
        if (string.IsNullOrEmpty(input))
            return ParameterValidationResult.Fail(Message(ValidationMessages.EmptyInput, name));
        if (parse(input) is not { } value)
            return ParameterValidationResult.Fail(Message(ValidationMessages.InvalidFormatValue, name));
        if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
            return ParameterValidationResult.Fail(Message(ValidationMessages.OutOfValueRange, name, min, max));
        return ParameterValidationResult.Success(value);
    }

    /// <summary>
    /// The templates are filled with the invariant culture, so a bound of 0.5 prints as "0.5".
    /// </summary>
    private static string Message(string template, params object[] args) => string.Format(CultureInfo.InvariantCulture, template, args);
}
