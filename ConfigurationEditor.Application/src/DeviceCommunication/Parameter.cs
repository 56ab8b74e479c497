/*
 * The base of every device parameter: name, access rights, unit suffix, the view the device asks
 * for (AS_NONE, AS_BIN, AS_IPV4 as the device names it), the Modbus register it lives in and its
 * position in its catalogue. Every kind keeps the value read from the device (DeviceValue) and the
 * value prepared for writing (PreparedValue, null when nothing is prepared) with its own type;
 * through a Parameter reference both read as object. The JSON of a project file names the kind.
 */
using System.Text.Json.Serialization;

namespace ConfigurationEditor.DeviceCommunication;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "Kind")]
[JsonDerivedType(typeof(UnsignedParameter), "Unsigned")]
[JsonDerivedType(typeof(SignedParameter), "Signed")]
[JsonDerivedType(typeof(FloatParameter), "Float")]
[JsonDerivedType(typeof(FloatFixPointParameter), "FloatFixPoint")]
[JsonDerivedType(typeof(DateTimeParameter), "DateTime")]
[JsonDerivedType(typeof(DateParameter), "Date")]
[JsonDerivedType(typeof(TimeParameter), "Time")]
[JsonDerivedType(typeof(IpAddressParameter), "IpAddress")]
[JsonDerivedType(typeof(StringParameter), "String")]
[JsonDerivedType(typeof(StreamParameter), "Stream")]
[JsonDerivedType(typeof(BoolParameter), "Bool")]
[JsonDerivedType(typeof(EnumParameter), "Enum")]
public abstract class Parameter
{
    public string Name { get; set; } = string.Empty;

    public AccessRights AccessRights { get; set; }

    public string Suffix { get; set; } = string.Empty;

    public string DesiredView { get; set; } = string.Empty;

    public ModbusInfo ModbusInfo { get; set; } = new();

    public int OrderNumber { get; set; }

    [JsonIgnore]
    public object? DeviceValue => DeviceValueObject;

    [JsonIgnore]
    public object? PreparedValue => PreparedValueObject;

    protected abstract object? DeviceValueObject { get; }

    protected abstract object? PreparedValueObject { get; }
}

/// <summary>
/// The Modbus register of a parameter: its address as the device writes it ("0x14") and its size.
/// </summary>
public class ModbusInfo
{
    public string Address { get; set; } = string.Empty;

    public int SizeBytes { get; set; }
}
