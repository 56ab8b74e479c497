/*
 * A flag (device type BOOL).
 */
namespace ConfigurationEditor.DeviceCommunication;

public class BoolParameter : Parameter
{
    /// <summary>
    /// Hides the base object-typed property with a typed one. The base PreparedValue still reaches
    /// it through PreparedValueObject.
    /// </summary>
    public new bool? PreparedValue { get; set; }

    public bool? DefaultValue { get; set; }

    public new bool? DeviceValue { get; set; }

    protected override object? DeviceValueObject => DeviceValue;

    protected override object? PreparedValueObject => PreparedValue;
}
