/*
 * Result-returning contract over the PLC library. Login turns a DeviceSetting into the session
 * that the stop, run, upload, autorun and application queries need, and Logout ends it. Steps that
 * return no value give Result<Unit>, and IsConnected needs only an address and a port.
 */
using System.Collections.Immutable;
using System.Net;
using FunctionalProgramming;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Public;

namespace DeviceCommunication
{
    internal interface IRpcJsonCommunication
    {
        Task<Result<PlcCommunicationSession>> Login(DeviceSetting deviceSetting, CancellationToken token);
        Task<Result<Unit>> Logout(PlcCommunicationSession session, CancellationToken token);
        Task<Result<IPlcInfo>> IsConnected(IPAddress ipAddress, int port, CancellationToken token);
        Task<Result<bool>> IsApplicationRunning(PlcCommunicationSession session, CancellationToken token);
        Task<Result<Unit>> StopApplication(PlcCommunicationSession session, CancellationToken token);
        Task<Result<Unit>> UploadFromData(PlcCommunicationSession session, ImmutableArray<UploadData> data, IProgress<int> progress, CancellationToken token);
        Task<Result<Unit>> RunApplicationWithoutDebug(PlcCommunicationSession session, CancellationToken token);
        Task<Result<bool>> IsAutoRunEnabled(PlcCommunicationSession session, CancellationToken token);
        /// <summary>
        /// Unlike the other calls, this one takes its session timeout from the caller.
        /// </summary>
        Task<Result<IApplicationInformation>> AskApplicationInformation(PlcCommunicationSession session, TimeSpan sessionTimeout, CancellationToken token);
    }
}
