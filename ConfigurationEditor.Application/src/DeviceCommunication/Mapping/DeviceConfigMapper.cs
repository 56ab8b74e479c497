/*
 * Maps between the device configuration JSON model (DeviceConfigModel) and the domain model.
 * MapToDomain reads a device reply: each catalogue's typed arrays become one parameter list in
 * the order Floats, FloatFixPoints, Unsigneds, Signeds, Enums, DateTimes, Dates, Times, Strings,
 * Streams, IpAddrs, Bools (OrderNumber counts them), and each "Value" becomes the device value.
 * MapToJson writes the tree back in the device's form with the device values, every array present.
 * MapSingleParameterToJson builds the request that writes one parameter: a catalogue holding only
 * the array of that parameter's kind, whose "Value" is the prepared value (the device value when
 * nothing is prepared).
 */
using DeviceConfigModel;

namespace ConfigurationEditor.DeviceCommunication.Mapping;

public static class DeviceConfigMapper
{
    /// <summary>
    /// The exact texts the device JSON uses for access rights. ToAccessRights turns any other text,
    /// or null, into AccessRights.None, and FromAccessRights writes None back as null, so an
    /// unrecognised text from the device is not kept on a round trip.
    /// </summary>
    private const string ReadOnlyAccess = "READ_ONLY_ACCESS";
    private const string ReadWriteAccess = "READ_WRITE_ACCESS";

    // ==============================
    // JSON → domain
    // ==============================

    public static DeviceParameters MapToDomain(this DeviceConfig config) => new()
    {
        DeviceName = config.Name ?? string.Empty,
        FirmwareVersion = config.FirmwareVersion ?? string.Empty,
        SerialNumber = config.FactoryNum ?? string.Empty,
        DeviceId = config.ID ?? string.Empty,
        HasPassword = config.HasPasswd,
        Algorithm = config.Algorithm is { } algorithm
            ? new DeviceAlgorithm(algorithm.Name ?? string.Empty, algorithm.Group ?? string.Empty,
                algorithm.Number ?? string.Empty, algorithm.Version ?? string.Empty)
            : new DeviceAlgorithm(),
        Catalogues = (config.Catalogues ?? []).Select(MapCatalogue).ToList()
    };

    /// <summary>
    /// Recurses through model.Catalogues, so children are mapped before the parent's parameters are
    /// numbered. A null array at any level counts as empty, so a catalogue with no arrays yields an
    /// empty parameter list instead of failing.
    /// </summary>
    private static ParameterCatalogue MapCatalogue(CatalogueModel model)
    {
        var parameters = new List<Parameter>();
        parameters.AddRange((model.Floats ?? []).Select(FromNumber<FloatParameter, double>));
        parameters.AddRange((model.FloatFixPoints ?? []).Select(FromNumber<FloatFixPointParameter, double>));
        parameters.AddRange((model.Unsigneds ?? []).Select(FromNumber<UnsignedParameter, ulong>));
        parameters.AddRange((model.Signeds ?? []).Select(FromNumber<SignedParameter, long>));
        parameters.AddRange((model.Enums ?? []).Select(FromEnum));
        parameters.AddRange((model.DateTimes ?? []).Select(FromRangedText<DateTimeParameter>));
        parameters.AddRange((model.Dates ?? []).Select(FromRangedText<DateParameter>));
        parameters.AddRange((model.Times ?? []).Select(FromRangedText<TimeParameter>));
        parameters.AddRange((model.Strings ?? []).Select(FromText<StringParameter>));
        parameters.AddRange((model.Streams ?? []).Select(FromText<StreamParameter>));
        parameters.AddRange((model.IpAddrs ?? []).Select(FromRangedText<IpAddressParameter>));
        parameters.AddRange((model.Bools ?? []).Select(FromBool));

        // OrderNumber is the index in this catalogue's combined list and restarts at zero in each
        // catalogue. For example, two Floats and one Enum get 0, 1 and 2. MapCatalogue for JSON
        // sorts by it when writing back.
        for (var i = 0; i < parameters.Count; i++)
            parameters[i].OrderNumber = i;

        return new ParameterCatalogue
        {
            Name = model.Name ?? string.Empty,
            AccessRights = ToAccessRights(model.AccessRights),
            Children = (model.Catalogues ?? []).Select(MapCatalogue).ToList(),
            Parameters = parameters
        };
    }

    /// <summary>
    /// Shared by the four numeric kinds. T is the struct type of the JSON model, and the constraint
    /// ties it to RangedParameter&lt;T?&gt;, so value, default, minimum and maximum are copied
    /// without conversion.
    /// </summary>
    private static TParameter FromNumber<TParameter, T>(NumberParameterModel<T> model)
        where TParameter : RangedParameter<T?>, new()
        where T : struct
        => FillCommon(new TParameter
        {
            // Only DeviceValue is filled from "Value". PreparedValue keeps its default of null,
            // which marks a freshly read parameter as having nothing prepared.
            DeviceValue = model.Value,
            DefaultValue = model.DefaultValue,
            MinValue = model.MinValue,
            MaxValue = model.MaxValue
        }, model);

    private static TParameter FromRangedText<TParameter>(TextParameterModel model)
        where TParameter : RangedParameter<string?>, new()
        => FillCommon(new TParameter
        {
            DeviceValue = model.Value,
            DefaultValue = model.DefaultValue,
            MinValue = model.MinValue,
            MaxValue = model.MaxValue
        }, model);

    /// <summary>
    /// STRING and STREAM have no range, so only the value, the default and the code page are
    /// copied. A missing EncodingCode becomes 0.
    /// </summary>
    private static TParameter FromText<TParameter>(TextParameterModel model)
        where TParameter : StringBasedParameter, new()
        => FillCommon(new TParameter
        {
            DeviceValue = model.Value,
            DefaultValue = model.DefaultValue,
            EncodingCode = model.EncodingCode ?? 0
        }, model);

    private static BoolParameter FromBool(BoolParameterModel model)
        => FillCommon(new BoolParameter
        {
            DeviceValue = model.Value,
            DefaultValue = model.DefaultValue
        }, model);

    private static EnumParameter FromEnum(EnumParameterModel model)
    {
        // A missing EnumValue gives an empty option list, and null default and device values.
        // Entries without a label get an empty one.
        var options = (model.EnumValue?.Entries ?? [])
            .Select(entry => new EnumOption { Value = entry.Value, Label = entry.Label ?? string.Empty })
            .ToList();
        var defaultEntry = model.EnumValue?.Default;
        var selectedEntry = model.EnumValue?.Selected;
        // One option object is set as both SelectedOption and SelectedDeviceOption, so both start
        // at the device's choice. For example, Selected {Value 2} among options 1, 2 and 3 gives
        // option 2 for both.
        var selectedOption = FindOption(options, selectedEntry);

        return FillCommon(new EnumParameter
        {
            Options = options,
            DefaultOption = FindOption(options, defaultEntry),
            SelectedOption = selectedOption,
            SelectedDeviceOption = selectedOption,
            DefaultValue = defaultEntry?.Value,
            DeviceValue = selectedEntry?.Value,
            EncodingCode = model.EncodingCode ?? 0,
            ConverterInfo = model.EnumConverter is { } converter
                ? new EnumConverterInfo
                {
                    EnumSize = converter.EnumSize,
                    MinValue = converter.MinVal,
                    MaxValue = converter.MaxVal,
                    FirstStringIndex = converter.FirstStringIndex,
                    IsNumericalEnum = converter.IsNumericalEnum
                }
                : null
        }, model);
    }

    /// <summary>
    /// The option with the entry's number; an entry that is not among the options gets an option
    /// of its own.
    /// </summary>
    private static EnumOption? FindOption(List<EnumOption> options, EnumEntryModel? entry)
    {
        // A missing default or selected entry leaves the matching option property null.
        if (entry is null)
            return null;

        // Matching is by number only, and the first match wins. When a match exists, the entry's
        // own label is ignored. A created option is not added to Options. For example, entry
        // {Value 5} with options 1 to 3 gives a new option 5 that only the property points at.
        return options.FirstOrDefault(option => option.Value == entry.Value)
               ?? new EnumOption { Value = entry.Value, Label = entry.Label ?? string.Empty };
    }

    /// <summary>
    /// Fills the fields every kind shares and returns the same instance, so the typed builders can
    /// wrap their initialisers in one expression. ModbusInfo is always a new object, even without
    /// ModbusDesc: an empty address and a size of 0.
    /// </summary>
    private static TParameter FillCommon<TParameter>(TParameter parameter, ParameterModel model)
        where TParameter : Parameter
    {
        parameter.Name = model.Name ?? string.Empty;
        parameter.AccessRights = ToAccessRights(model.AccessRights);
        parameter.Suffix = model.Suffix ?? string.Empty;
        parameter.DesiredView = model.DesiredView ?? string.Empty;
        parameter.ModbusInfo = new ModbusInfo
        {
            Address = model.ModbusDesc?.Addr ?? string.Empty,
            SizeBytes = model.ModbusDesc?.SizeBytes ?? 0
        };
        return parameter;
    }

    /// <summary>
    /// Compares the exact, case-sensitive texts.
    /// </summary>
    private static AccessRights ToAccessRights(string? accessRights) => accessRights switch
    {
        ReadOnlyAccess => AccessRights.ReadOnlyAccess,
        ReadWriteAccess => AccessRights.ReadWriteAccess,
        _ => AccessRights.None
    };

    // ==============================
    // domain → JSON
    // ==============================

    public static DeviceConfig MapToJson(this DeviceParameters parameters) => new()
    {
        Name = parameters.DeviceName,
        FirmwareVersion = parameters.FirmwareVersion,
        FactoryNum = parameters.SerialNumber,
        HasPasswd = parameters.HasPassword,
        ID = parameters.DeviceId,
        Algorithm = new AlgorithmModel
        {
            Name = parameters.Algorithm.Name,
            Group = parameters.Algorithm.Group,
            Number = parameters.Algorithm.Number,
            Version = parameters.Algorithm.Version
        },
        Catalogues = parameters.Catalogues.Select(MapCatalogue).ToList()
    };

    private static CatalogueModel MapCatalogue(ParameterCatalogue catalogue)
    {
        // Every array starts empty, so the written catalogue lists all twelve arrays, including
        // empty ones. AddParameter's ??= then only appends.
        var model = new CatalogueModel
        {
            Name = catalogue.Name,
            AccessRights = FromAccessRights(catalogue.AccessRights),
            Catalogues = catalogue.Children.Select(MapCatalogue).ToList(),
            Floats = [],
            FloatFixPoints = [],
            Unsigneds = [],
            Signeds = [],
            Enums = [],
            DateTimes = [],
            Dates = [],
            Times = [],
            Strings = [],
            Streams = [],
            IpAddrs = [],
            Bools = []
        };

        // Sorting restores the read order within each typed array, and OrderBy keeps list order
        // for equal numbers. usePrepared is false, so the whole-tree form carries device values
        // and ignores anything prepared.
        foreach (var parameter in catalogue.Parameters.OrderBy(p => p.OrderNumber))
            AddParameter(model, parameter, usePrepared: false);

        return model;
    }

    /// <summary>
    /// A catalogue with no name holding the one array of this parameter's kind with this parameter;
    /// the other arrays stay null, so a writer that ignores nulls leaves them out.
    /// </summary>
    public static CatalogueModel MapSingleParameterToJson(this Parameter parameter)
    {
        // All arrays of a new CatalogueModel are null. AddParameter creates only the one it needs,
        // and Name stays unset.
        var model = new CatalogueModel();
        AddParameter(model, parameter, usePrepared: true);
        return model;
    }

    private static void AddParameter(CatalogueModel model, Parameter parameter, bool usePrepared)
    {
        // Dispatches on the runtime type. Each kind goes to the array MapCatalogue reads it from,
        // so a tree survives MapToJson and MapToDomain.
        switch (parameter)
        {
            // ??= creates the array on first use in the single-parameter case. In the whole-tree
            // case the arrays already exist.
            case FloatParameter p:
                (model.Floats ??= []).Add(ToNumber(p, usePrepared));
                break;
            case FloatFixPointParameter p:
                (model.FloatFixPoints ??= []).Add(ToNumber(p, usePrepared));
                break;
            case UnsignedParameter p:
                (model.Unsigneds ??= []).Add(ToNumber(p, usePrepared));
                break;
            case SignedParameter p:
                (model.Signeds ??= []).Add(ToNumber(p, usePrepared));
                break;
            case EnumParameter p:
                (model.Enums ??= []).Add(ToEnum(p, usePrepared));
                break;
            case DateTimeParameter p:
                (model.DateTimes ??= []).Add(ToRangedText(p, usePrepared));
                break;
            case DateParameter p:
                (model.Dates ??= []).Add(ToRangedText(p, usePrepared));
                break;
            case TimeParameter p:
                (model.Times ??= []).Add(ToRangedText(p, usePrepared));
                break;
            case StringParameter p:
                (model.Strings ??= []).Add(ToText(p, usePrepared));
                break;
            case StreamParameter p:
                (model.Streams ??= []).Add(ToText(p, usePrepared));
                break;
            case IpAddressParameter p:
                (model.IpAddrs ??= []).Add(ToRangedText(p, usePrepared));
                break;
            case BoolParameter p:
                (model.Bools ??= []).Add(ToBool(p, usePrepared));
                break;
            default:
                // Any Parameter subclass without a case here throws, which aborts the whole
                // MapToJson call, not just that parameter.
                throw new NotSupportedException($"Parameter type {parameter.GetType().Name} has no JSON form");
        }
    }

    private static NumberParameterModel<T> ToNumber<T>(RangedParameter<T?> parameter, bool usePrepared)
        where T : struct
        => ToCommon(new NumberParameterModel<T>
        {
            // The prepared value is used only when writing a single parameter and something is
            // prepared. For example, DeviceValue 10 and PreparedValue 12 give 12 here and 10 from
            // MapToJson. A null PreparedValue gives 10.
            Value = usePrepared && parameter.PreparedValue.HasValue ? parameter.PreparedValue : parameter.DeviceValue,
            DefaultValue = parameter.DefaultValue,
            MinValue = parameter.MinValue,
            MaxValue = parameter.MaxValue
        }, parameter);

    /// <summary>
    /// For text kinds, "nothing prepared" means null. An empty prepared string counts as prepared
    /// and is written.
    /// </summary>
    private static TextParameterModel ToRangedText(RangedParameter<string?> parameter, bool usePrepared)
        => ToCommon(new TextParameterModel
        {
            Value = usePrepared && parameter.PreparedValue is not null ? parameter.PreparedValue : parameter.DeviceValue,
            DefaultValue = parameter.DefaultValue,
            MinValue = parameter.MinValue,
            MaxValue = parameter.MaxValue
        }, parameter);

    /// <summary>
    /// Same choice of value as the ranged texts. The code page is written back unchanged.
    /// </summary>
    private static TextParameterModel ToText(StringBasedParameter parameter, bool usePrepared)
        => ToCommon(new TextParameterModel
        {
            Value = usePrepared && parameter.PreparedValue is not null ? parameter.PreparedValue : parameter.DeviceValue,
            DefaultValue = parameter.DefaultValue,
            EncodingCode = parameter.EncodingCode
        }, parameter);

    /// <summary>
    /// A prepared false counts as prepared because only HasValue is tested.
    /// </summary>
    private static BoolParameterModel ToBool(BoolParameter parameter, bool usePrepared)
        => ToCommon(new BoolParameterModel
        {
            Value = usePrepared && parameter.PreparedValue.HasValue ? parameter.PreparedValue : parameter.DeviceValue,
            DefaultValue = parameter.DefaultValue
        }, parameter);

    private static EnumParameterModel ToEnum(EnumParameter parameter, bool usePrepared)
    {
        // value is an option number. It is the prepared number for a single write when set,
        // otherwise the device number.
        var value = usePrepared && parameter.PreparedValue.HasValue ? parameter.PreparedValue : parameter.DeviceValue;

        // The entry list, default and selection are rebuilt from the numbers. The *Option
        // properties are not read here, so only the long values decide what is written.
        return ToCommon(new EnumParameterModel
        {
            EnumValue = new EnumValueModel
            {
                EntriesCount = parameter.Options.Count,
                Entries = parameter.Options.Select(ToEntry).ToList(),
                Default = parameter.DefaultValue is { } defaultValue ? ToEntry(parameter, defaultValue) : null,
                Selected = value is { } selected ? ToEntry(parameter, selected) : null
            },
            EnumConverter = parameter.ConverterInfo is { } converter
                ? new EnumConverterModel
                {
                    EnumSize = converter.EnumSize,
                    MinVal = converter.MinValue,
                    MaxVal = converter.MaxValue,
                    FirstStringIndex = converter.FirstStringIndex,
                    IsNumericalEnum = converter.IsNumericalEnum
                }
                : null,
            EncodingCode = parameter.EncodingCode
        }, parameter);
    }

    /// <summary>
    /// Copies every option as it stands, in list order.
    /// </summary>
    private static EnumEntryModel ToEntry(EnumOption option) => new() { Label = option.Label, Value = option.Value };

    /// <summary>
    /// The label is looked up among Options by number. A number not among them gets an empty label.
    /// For example, prepared value 7 with options 1 to 3 gives {Label "", Value 7}.
    /// </summary>
    private static EnumEntryModel ToEntry(EnumParameter parameter, long value) => new()
    {
        Label = parameter.Options.FirstOrDefault(option => option.Value == value)?.Label ?? string.Empty,
        Value = value
    };

    /// <summary>
    /// Mirror of FillCommon. ModbusDesc is always written, even with an empty address and a size of
    /// 0.
    /// </summary>
    private static TModel ToCommon<TModel>(TModel model, Parameter parameter) where TModel : ParameterModel
    {
        model.Name = parameter.Name;
        model.AccessRights = FromAccessRights(parameter.AccessRights);
        model.DesiredView = parameter.DesiredView;
        model.Suffix = parameter.Suffix;
        model.ModbusDesc = new ModbusDescModel
        {
            Addr = parameter.ModbusInfo.Address,
            SizeBytes = parameter.ModbusInfo.SizeBytes
        };
        return model;
    }

    /// <summary>
    /// None, and any value without a named case, becomes null.
    /// </summary>
    private static string? FromAccessRights(AccessRights accessRights) => accessRights switch
    {
        AccessRights.ReadOnlyAccess => ReadOnlyAccess,
        AccessRights.ReadWriteAccess => ReadWriteAccess,
        _ => null
    };
}
