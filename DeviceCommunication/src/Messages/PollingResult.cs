/*
 * Carries the outcome of one device poll and can be built only through two factories. A success
 * holds device details and the autorun flag, with a null Error. A failure holds a ConnectionError,
 * with a null DeviceInfo and IsAutorunMode set to None. Both keep the process id, so a reader
 * checks Error for null to tell the cases apart.
 */
using FunctionalProgramming;

namespace DeviceCommunication.Messages
{
    internal sealed class PollingResult
    {
        internal DeviceInfo DeviceInfo { get; }
        internal ConnectionError Error { get; }
        internal Option<bool> IsAutorunMode { get; }
        internal uint ProcessId { get; }
        
        /// <summary>
        /// The constructor is private so that the factories fix which fields are null in each case.
        /// </summary>
        private PollingResult(ConnectionError error, Option<bool> isAutorunMode, DeviceInfo deviceInfo, uint processId)
        {
            Error = error;
            IsAutorunMode = isAutorunMode;
            DeviceInfo = deviceInfo;
            ProcessId = processId;
        }

        /// <summary>
        /// IsAutorunMode stays an Option, so a successful poll can still leave the flag unknown.
        /// </summary>
        internal static PollingResult AsSuccessful(string deviceName, string deviceVersion, string deviceModel, string deviceModification, bool isApplicationRunning, Option<bool> isAutorunMode, uint processId)
            => new PollingResult(null, isAutorunMode, new DeviceInfo(deviceName, deviceVersion, deviceModel, deviceModification, isApplicationRunning), processId);

        internal static PollingResult AsFailure(string errorTitle, string errorMessage, uint processId)
            => new PollingResult(new ConnectionError(errorTitle, errorMessage), Prelude.None, null, processId);
    }    

    /// <summary>
    /// Device details for a successful poll. This type is separate from the DeviceInfo that Login
    /// fills with target fields.
    /// </summary>
    internal sealed class DeviceInfo
    {
        internal string DeviceName { get; }
        internal string DeviceVersion { get; }
        internal string DeviceModel { get; }
        internal string DeviceModification { get; }
        internal bool IsApplicationRunning { get; }
        public DeviceInfo(string deviceName, string deviceVersion, string deviceModel, string deviceModification, bool isApplicationRunning)
        {
            DeviceName = deviceName;
            DeviceVersion = deviceVersion;
            DeviceModel = deviceModel;
            DeviceModification = deviceModification;
            IsApplicationRunning = isApplicationRunning;
        }
    }

    internal sealed class ConnectionError
    {
        internal string ErrorTitle { get; }
        internal string ErrorMessage { get; }
        public ConnectionError(string errorTitle, string errorMessage)
        {
            ErrorTitle = errorTitle;
            ErrorMessage = errorMessage;
        }
    }
}
