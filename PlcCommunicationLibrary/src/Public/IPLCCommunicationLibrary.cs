/*
 * The entry point of the library: logs in to a PLC at an address and port (giving the session the
 * other calls take), asks a PLC for its info without a session, and runs the application
 * commands of a session.
 */
using System.Net;
using PlcCommunicationLibrary.Domain;

namespace PlcCommunicationLibrary.Public;

public interface IPLCCommunicationLibrary
{
    Task<PlcCommunicationSession> Login(string user, string password, IPAddress address, int port, DeviceInfo deviceInfo, TimeSpan timeout, CancellationToken cancellation);
    Task<IPlcInfo> IsConnected(IPAddress address, int port, TimeSpan timeout, CancellationToken cancellation);
    Task Logout(PlcCommunicationSession session, CancellationToken cancellation);
    Task<bool> HasRunnedApplication(PlcCommunicationSession session, CancellationToken cancellation);
    Task<bool> IsAutorunMode(PlcCommunicationSession session, CancellationToken cancellation);
    Task StopWithoutDebug(PlcCommunicationSession session, CancellationToken cancellation);
    Task RunWithoutDebug(PlcCommunicationSession session, CancellationToken cancellation);
    Task<IApplicationInformation> AskApplicationInformation(PlcCommunicationSession session, TimeSpan sessionTimeout, CancellationToken cancellation);
}
