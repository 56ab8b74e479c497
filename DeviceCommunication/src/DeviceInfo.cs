/*
 * Carries the outcome of querying a device. On success it holds identity strings and run flags; on
 * failure it holds an error title and message. IsFailure tells the two apart.
 */
namespace DeviceCommunication;

internal readonly record struct DeviceInfo
{
    internal string DeviceName { get; }
    internal string DeviceVersion { get; }
    internal string DeviceModel { get; }
    internal string DeviceModification { get; }
    internal string ErrorTitle { get; }
    internal string ErrorMessage { get; }

    public bool IsAutorunMode { get; }
    public bool IsApplicationRunning { get; }

    internal DeviceInfo(
        string deviceName,
        string deviceVersion,
        string deviceModel,
        string deviceModification,
        string errorTitle,
        string errorMessage,
        bool isAutorunMode,
        bool isApplicationRunning
    )
    {
        DeviceName = deviceName;
        DeviceVersion = deviceVersion;
        IsAutorunMode = isAutorunMode;
        IsApplicationRunning = isApplicationRunning;
        ErrorTitle = errorTitle;
        ErrorMessage = errorMessage;
        DeviceModel = deviceModel;
        DeviceModification = deviceModification;
    }

    /// <summary>
    /// The failure form leaves every identity string null and both flags false. Callers must check
    /// IsFailure before reading them.
    /// </summary>
    internal DeviceInfo(string errorTitle, string errorMessage)
    {
        DeviceName = null;
        DeviceVersion = null;
        DeviceModel = null;
        DeviceModification = null;
        IsAutorunMode = false;
        IsApplicationRunning = false;
        ErrorTitle = errorTitle;
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// A value is a failure when either error string is non-null, even if the full constructor
    /// built it. An empty string still counts as an error; only null means none.
    /// </summary>
    internal bool IsFailure => ErrorMessage != null || ErrorTitle != null;
}
