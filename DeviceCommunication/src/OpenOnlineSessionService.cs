/*
 * Opens an online session on a device and keeps it only if a running application reports the
 * expected project id and revision. It logs in, asks whether the application runs, then requests
 * application information with a five-second limit. A stopped application yields
 * InvalidOperationException and a mismatch yields DeviceProjectMismatchException. Any failure
 * after login logs the same session out, and TryCatch turns thrown exceptions into failed results.
 */
namespace DeviceCommunication;

using DeviceCommunication.Exceptions;
using FunctionalProgramming;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Public;

internal sealed class OpenOnlineSessionService(IRpcJsonCommunication rpcJsonCommunication)
    : IOpenOnlineSessionService
{
    public Task<Result<PlcCommunicationSession>> OpenOnlineSession(Guid projectUId, string projectRevision,
        DeviceSetting setting, CancellationToken token) => Prelude.TryCatch(() =>
    {
        return rpcJsonCommunication.Login(setting, token)
               .Bind(session =>
                   rpcJsonCommunication.IsApplicationRunning(session, token)
                       .Bind(isRunning => (from c in Prelude.Some(Unit.Default)
                                                              where isRunning
                                                              select c)
                                                                  .Map(c => rpcJsonCommunication.AskApplicationInformation(session, TimeSpan.FromSeconds(5), token)
                                                                      .Bind(appInfo => (from r in Prelude.Some<Result<PlcCommunicationSession>>(session)
                                                                                        where IsDeviceProjectMatch(appInfo, projectUId, projectRevision)
                                                                                        select r)
                                                                          .GetOrElse(new DeviceProjectMismatchException()), token))
                           .GetOrElse(new InvalidOperationException()), token)
                       .OnFailure(_ => rpcJsonCommunication.Logout(session, token)), token);
    }, token);

    /// <summary>
    /// The comparison is ordinal. Guid.ToString() gives lowercase hyphenated text such as
    /// "0f8fad5b-d9cb-469f-a165-70867728950e", so an id reported in uppercase or with braces does
    /// not match.
    /// </summary>
    private static bool IsDeviceProjectMatch(IApplicationInformation appInfo, Guid projectUId, string projectRevision) => string.Equals(appInfo.ProjectID, projectUId.ToString(), StringComparison.Ordinal) && string.Equals(appInfo.ProjectRevision, projectRevision, StringComparison.Ordinal);
}
