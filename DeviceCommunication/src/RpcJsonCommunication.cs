/*
 * Adapts the PLC communication library to calls that return a Result. Each public method wraps one
 * library call in a lambda and hands it, with the caller's token, to Prelude.TryCatch, so callers
 * get a Task of Result instead of a bare task. Login is the entry point: it parses the string
 * connection settings and yields the session that every other session-based method takes. Library
 * calls that return a plain Task come back as Result<Unit>. Only IsConnected works from an address
 * and port without a session.
 */
using System.Collections.Immutable;
using System.Net;
using FunctionalProgramming;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Public;
using DeviceCommunication.Properties;

namespace DeviceCommunication
{
    internal class RpcJsonCommunication : IRpcJsonCommunication
    {
        /// <summary>
        /// One timeout shared by Login and IsConnected; AskApplicationInformation uses the timeout
        /// its caller passes instead.
        /// </summary>
        private readonly TimeSpan _defaultTimeOut = TimeSpan.FromMilliseconds(30000);
        private readonly IPLCCommunicationLibrary _communication;

        public RpcJsonCommunication(IPLCCommunicationLibrary communication)
        {
            _communication = communication;
        }

        public Task<Result<PlcCommunicationSession>> Login(DeviceSetting deviceSetting, CancellationToken token)
        {
            // Parsing happens inside the async lambda, so an invalid address or port throws inside
            // the returned task, which goes to TryCatch, rather than out of Login itself.
            Func<Task<PlcCommunicationSession>> loginAsyncFunc = async () =>
            {
                var (ipAddress, port, user, password) = ParseSetting(deviceSetting);
                // Target id, version and modification are copied from the setting as they are.
                var deviceInfo = new PlcCommunicationLibrary.Public.DeviceInfo()
                {
                    TargetID = deviceSetting.TargetId,
                    TargetVersion = deviceSetting.TargetVersion,
                    Modification = deviceSetting.Modification
                };

                return await _communication.Login(user, password, ipAddress, port, deviceInfo, _defaultTimeOut, token);
            };

            return Prelude.TryCatch(loginAsyncFunc, token);
        }

        public Task<Result<Unit>> Logout(PlcCommunicationSession session, CancellationToken token)
        {
            Func<Task> logoutAsyncFunc = () => _communication.Logout(session, token);
            return Prelude.TryCatch(logoutAsyncFunc, token);
        }

        public Task<Result<IPlcInfo>> IsConnected(IPAddress ipAddress, int port, CancellationToken token)
        {
            Func<Task<IPlcInfo>> isConnectedAsyncFunc = () => _communication.IsConnected(ipAddress, port, _defaultTimeOut, token);
            return Prelude.TryCatch(isConnectedAsyncFunc, token);
        }

        public Task<Result<bool>> IsApplicationRunning(PlcCommunicationSession session, CancellationToken token)
        {
            Func<Task<bool>> isApplicationRunningAsyncFunc = async () => await _communication.HasRunnedApplication(session, token);
            return Prelude.TryCatch(isApplicationRunningAsyncFunc, token);
        }

        public Task<Result<Unit>> StopApplication(PlcCommunicationSession session, CancellationToken token)
        {
            Func<Task> stopApplication = () => _communication.StopWithoutDebug(session, token);
            return Prelude.TryCatch(stopApplication, token);
        }

        public Task<Result<Unit>> UploadFromData(PlcCommunicationSession session, ImmutableArray<UploadData> data, IProgress<int> progress, CancellationToken token)
        {
            // The upload goes through the session's own PLCfiles object rather than the shared
            // library instance, and the progress reporter is forwarded as given.
            Func<Task> uploadData = () => session.PLCfiles.UploadFromData(data, progress, token);
            return Prelude.TryCatch(uploadData, token);
        }

        public Task<Result<Unit>> RunApplicationWithoutDebug(PlcCommunicationSession session, CancellationToken token)
        {
            Func<Task> runApplication = () => _communication.RunWithoutDebug(session, token);
            return Prelude.TryCatch(runApplication, token);
        }

        public Task<Result<bool>> IsAutoRunEnabled(PlcCommunicationSession session, CancellationToken token)
        {
            Func<Task<bool>> isAutorunModeAsyncFunc = async () => await _communication.IsAutorunMode(session, token);
            return Prelude.TryCatch(isAutorunModeAsyncFunc, token);
        }

        public Task<Result<IApplicationInformation>> AskApplicationInformation(PlcCommunicationSession session, TimeSpan sessionTimeout, CancellationToken token)
        {
            Func<Task<IApplicationInformation>> askApplicationInformation = async () => await _communication.AskApplicationInformation(session, sessionTimeout, token);
            return Prelude.TryCatch(askApplicationInformation, token);
        }

        /// <summary>
        /// Returns the values in the order Login destructures them. The port must parse as an int:
        /// "502" gives 502, while "abc" throws InvalidOperationException with the resource message.
        /// User and password pass through unchanged.
        /// </summary>
        private static (IPAddress, int, string, string) ParseSetting(DeviceSetting setting)
        {
            if (!IPAddress.TryParse(setting.IpAddress, out var ipAddress))
                throw new InvalidOperationException(Resources.InvalidIpAddress);
            if (!int.TryParse(setting.Port, out var port))
                throw new InvalidOperationException(Resources.InvalidPort);
            return (ipAddress, port, setting.User, setting.Password);
        }
    }
}
