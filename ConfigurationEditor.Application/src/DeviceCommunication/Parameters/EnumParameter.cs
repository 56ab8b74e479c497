/*
 * A choice among labelled numeric options (device type ENUM). The values are the options' numbers:
 * DeviceValue read from the device, PreparedValue to be written, DefaultValue the device default.
 * The *Option properties point at the matching options (SelectedOption is the one shown, at first
 * the device's). ConverterInfo carries the device's enum converter settings unchanged.
 */
namespace ConfigurationEditor.DeviceCommunication;

public class EnumParameter : Parameter
{
    public List<EnumOption> Options { get; set; } = [];

    public EnumOption? DefaultOption { get; set; }

    public EnumOption? PreparedOption { get; set; }

    public EnumOption? SelectedOption { get; set; }

    public EnumOption? SelectedDeviceOption { get; set; }

    public long? DefaultValue { get; set; }

    public new long? DeviceValue { get; set; }

    public new long? PreparedValue { get; set; }

    public int EncodingCode { get; set; }

    public EnumConverterInfo? ConverterInfo { get; set; }

    protected override object? DeviceValueObject => DeviceValue;

    protected override object? PreparedValueObject => PreparedValue;
}

/// <summary>
/// One option of an enum parameter: its number and its label.
/// </summary>
public class EnumOption
{
    public long Value { get; set; }

    public string Label { get; set; } = string.Empty;
}

/// <summary>
/// How the device stores an enum: size in bytes, value range, index of the first label string and
/// whether the labels are numbers.
/// </summary>
public class EnumConverterInfo
{
    public int EnumSize { get; set; }

    public long MinValue { get; set; }

    public long MaxValue { get; set; }

    public int FirstStringIndex { get; set; }

    public bool IsNumericalEnum { get; set; }
}
