/*
 * The parameters with a value range: a default, a minimum and a maximum beside the device and
 * prepared values. The type argument is the value's type, nullable so that a value the device did
 * not give (or nothing prepared) is null.
 */
namespace ConfigurationEditor.DeviceCommunication;

public abstract class RangedParameter : Parameter;

public abstract class RangedParameter<T> : RangedParameter
{
    public new T PreparedValue { get; set; } = default!;

    public T DefaultValue { get; set; } = default!;

    public new T DeviceValue { get; set; } = default!;

    public T MinValue { get; set; } = default!;

    public T MaxValue { get; set; } = default!;

    protected override object? DeviceValueObject => DeviceValue;

    protected override object? PreparedValueObject => PreparedValue;
}

/// <summary>
/// An unsigned integer (device type UNSIGNED, 1 to 8 bytes).
/// </summary>
public class UnsignedParameter : RangedParameter<ulong?>;

/// <summary>
/// A signed integer (device type SIGNED).
/// </summary>
public class SignedParameter : RangedParameter<long?>;

/// <summary>
/// A floating-point number (device type FLOAT).
/// </summary>
public class FloatParameter : RangedParameter<double?>;

/// <summary>
/// A fixed-point number (device type FLOAT_FIXED_POINT).
/// </summary>
public class FloatFixPointParameter : RangedParameter<double?>;

/// <summary>
/// A date and time in the device's text form, e.g. "Sat Aug 10 10:00:00 2025".
/// </summary>
public class DateTimeParameter : RangedParameter<string?>;

/// <summary>
/// A date in the device's text form.
/// </summary>
public class DateParameter : RangedParameter<string?>;

/// <summary>
/// A duration in the device's text form, e.g. "180.00:00:00".
/// </summary>
public class TimeParameter : RangedParameter<string?>;

/// <summary>
/// An IPv4 address in dotted form.
/// </summary>
public class IpAddressParameter : RangedParameter<string?>;
