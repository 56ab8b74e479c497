/*
 * Opens a session for a project identified by GUID and revision, using the given device setting,
 * and reports failure through the Result.
 */
using FunctionalProgramming;
using PlcCommunicationLibrary.Domain;

namespace DeviceCommunication
{
    internal interface IOpenOnlineSessionService
    {
        Task<Result<PlcCommunicationSession>> OpenOnlineSession(Guid projectUId, string projectRevision, DeviceSetting deviceSetting, CancellationToken token);
    }
}
