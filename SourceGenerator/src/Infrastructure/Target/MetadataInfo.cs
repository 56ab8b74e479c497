/*
 * Target-wide data of a device target: its Id (the target_ID define must equal it) and the
 * minimal firmware version, plus the modification and files-to-PLC records the target carries.
 */
namespace SourceGenerator.Infrastructure.Target;

public sealed class MetadataInfo
{
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// "major.minor.build" such as "1.2.0345"; it becomes the MinimalFirmwareVersion defines.
    /// </summary>
    public string? MinimalFirmwareVersion { get; init; }
}

/// <summary>
/// A hardware modification of the target; the generator reads none of its data.
/// </summary>
public sealed class Modification
{
}

/// <summary>
/// The set of files the target writes to the PLC; the generator reads none of its data.
/// </summary>
public sealed class Files2PLCSet
{
}
