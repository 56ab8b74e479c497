/*
 * The text parameters (device types STRING and STREAM): values without a range, and the code page
 * the device stores them in.
 */
namespace ConfigurationEditor.DeviceCommunication;

public abstract class StringBasedParameter : Parameter
{
    public new string? PreparedValue { get; set; }

    public string? DefaultValue { get; set; }

    public new string? DeviceValue { get; set; }

    public int EncodingCode { get; set; }

    protected override object? DeviceValueObject => DeviceValue;

    protected override object? PreparedValueObject => PreparedValue;
}

public class StringParameter : StringBasedParameter;

public class StreamParameter : StringBasedParameter;
