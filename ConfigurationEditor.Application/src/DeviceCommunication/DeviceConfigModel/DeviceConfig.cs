/*
 * The device configuration as JSON, in the form the native CsDev library reads and writes (and the
 * simulated device in CsDevMock produces): the device identity, its algorithm and a tree of
 * catalogues, each holding child catalogues and one array per parameter kind. Property names are
 * the JSON names. Members the device may leave out are nullable, so that a request written with
 * "ignore nulls" carries only what it sets (a single-parameter write is a catalogue with one array).
 */
namespace DeviceConfigModel;

public class DeviceConfig
{
    public string? Name { get; set; }

    public string? FirmwareVersion { get; set; }

    public string? FactoryNum { get; set; }

    public bool HasPasswd { get; set; }

    public string? ID { get; set; }

    public AlgorithmModel? Algorithm { get; set; }

    public List<CatalogueModel>? Catalogues { get; set; }
}

public class AlgorithmModel
{
    public string? Name { get; set; }

    public string? Group { get; set; }

    public string? Number { get; set; }

    public string? Version { get; set; }
}

public class CatalogueModel
{
    public string? Name { get; set; }

    /// <summary>
    /// READ_ONLY_ACCESS or READ_WRITE_ACCESS.
    /// </summary>
    public string? AccessRights { get; set; }

    public List<CatalogueModel>? Catalogues { get; set; }

    public List<NumberParameterModel<double>>? Floats { get; set; }

    public List<NumberParameterModel<double>>? FloatFixPoints { get; set; }

    public List<NumberParameterModel<ulong>>? Unsigneds { get; set; }

    public List<NumberParameterModel<long>>? Signeds { get; set; }

    public List<EnumParameterModel>? Enums { get; set; }

    public List<TextParameterModel>? DateTimes { get; set; }

    public List<TextParameterModel>? Dates { get; set; }

    public List<TextParameterModel>? Times { get; set; }

    public List<TextParameterModel>? Strings { get; set; }

    public List<TextParameterModel>? Streams { get; set; }

    public List<TextParameterModel>? IpAddrs { get; set; }

    public List<BoolParameterModel>? Bools { get; set; }
}

/// <summary>
/// The members every parameter kind has.
/// </summary>
public abstract class ParameterModel
{
    public string? Name { get; set; }

    public string? AccessRights { get; set; }

    /// <summary>
    /// AS_NONE, AS_BIN or AS_IPV4.
    /// </summary>
    public string? DesiredView { get; set; }

    public string? Suffix { get; set; }

    public ModbusDescModel? ModbusDesc { get; set; }
}

public class ModbusDescModel
{
    /// <summary>
    /// The register address in hex, e.g. "0x14".
    /// </summary>
    public string? Addr { get; set; }

    public int SizeBytes { get; set; }
}

/// <summary>
/// Floats and FloatFixPoints (double), Unsigneds (ulong) and Signeds (long).
/// </summary>
public class NumberParameterModel<T> : ParameterModel where T : struct
{
    public T? Value { get; set; }

    public T? DefaultValue { get; set; }

    public T? MinValue { get; set; }

    public T? MaxValue { get; set; }
}

/// <summary>
/// The kinds whose values are text: DateTimes ("Sat Aug 10 10:00:00 2025"), Dates, Times
/// ("180.00:00:00"), IpAddrs, and Strings and Streams (which have no range but a code page).
/// </summary>
public class TextParameterModel : ParameterModel
{
    public string? Value { get; set; }

    public string? DefaultValue { get; set; }

    public string? MinValue { get; set; }

    public string? MaxValue { get; set; }

    public int? EncodingCode { get; set; }
}

public class BoolParameterModel : ParameterModel
{
    public bool? Value { get; set; }

    public bool? DefaultValue { get; set; }
}

public class EnumParameterModel : ParameterModel
{
    public EnumValueModel? EnumValue { get; set; }

    public EnumConverterModel? EnumConverter { get; set; }

    public int? EncodingCode { get; set; }
}

public class EnumValueModel
{
    public int EntriesCount { get; set; }

    public List<EnumEntryModel>? Entries { get; set; }

    public EnumEntryModel? Default { get; set; }

    public EnumEntryModel? Selected { get; set; }
}

public class EnumEntryModel
{
    public string? Label { get; set; }

    public long Value { get; set; }
}

public class EnumConverterModel
{
    public int EnumSize { get; set; }

    public long MaxVal { get; set; }

    public long MinVal { get; set; }

    public int FirstStringIndex { get; set; }

    public bool IsNumericalEnum { get; set; }
}
