/*
 * The library's one implementation: checks the caller's input, opens a connection to
 * http://<address>:<port>/ for each login (and a short-lived one for IsConnected), and hands the
 * session commands to the connection inside the session.
 */
using System.Net;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public.Exceptions;

namespace PlcCommunicationLibrary.Public;

/// <summary>
/// The class has no fields of its own. Every session command reaches the PLC through the connection
/// stored in the PlcCommunicationSession that Login returned.
/// </summary>
public sealed class PLCCommunicationLibrary : IPLCCommunicationLibrary
{
    /// <summary>
    /// Empty user or password and a port outside 1..65535 give WrongInputDataException before any
    /// request. A failed login closes its connection.
    /// </summary>
    public async Task<PlcCommunicationSession> Login(string user, string password, IPAddress address, int port, DeviceInfo deviceInfo, TimeSpan timeout, CancellationToken cancellation)
    {
        // Only null and empty are refused, so a user or password made only of spaces passes to the
        // PLC.
        if (string.IsNullOrEmpty(user)) throw new WrongInputDataException(Strings.PlcCommEmptyLoginExceptionMessage);
        if (string.IsNullOrEmpty(password)) throw new WrongInputDataException(Strings.PlcCommEmptyPasswordExceptionMessage);
        CheckPort(port);

        // The connection is built only after every input check has passed, so bad input never
        // creates an HttpClient.
        var connection = new BasePLCCommunicationSession(address, port, timeout);
        try
        {
            // On success the connection stays open inside the returned session, and Logout later
            // disposes it.
            return await connection.Login(user, password, deviceInfo, cancellation);
        }
        catch
        {
            // This disposes on every failure, including a refused login, a timeout, or a failed
            // device check after the connection's own logout.
            connection.Dispose();
            // Rethrowing keeps the original exception and stack trace; error code 10, for example,
            // still surfaces as WrongCredtionalException.
            throw;
        }
    }

    public async Task<IPlcInfo> IsConnected(IPAddress address, int port, TimeSpan timeout, CancellationToken cancellation)
    {
        CheckPort(port);
        using var connection = new BasePLCCommunicationSession(address, port, timeout);
        // The call is awaited so that the using disposes the connection only after the getinfo
        // reply has arrived.
        return await connection.IsConnected(cancellation);
    }

    /// <summary>
    /// These methods return the connection's task directly. A null session, or one with no
    /// connection, throws WrongSessionException from the call itself, before any task exists.
    /// </summary>
    public Task Logout(PlcCommunicationSession session, CancellationToken cancellation) =>
        Connection(session).Logout(cancellation);

    public Task<bool> HasRunnedApplication(PlcCommunicationSession session, CancellationToken cancellation) =>
        Connection(session).HasRunnedApplication(cancellation);

    public Task<bool> IsAutorunMode(PlcCommunicationSession session, CancellationToken cancellation) =>
        Connection(session).IsAutorunMode(cancellation);

    public Task StopWithoutDebug(PlcCommunicationSession session, CancellationToken cancellation) =>
        Connection(session).StopWithoutDebug(cancellation);

    public Task RunWithoutDebug(PlcCommunicationSession session, CancellationToken cancellation) =>
        Connection(session).RunWithoutDebug(cancellation);

    /// <summary>
    /// sessionTimeout bounds only this getappinfo reply. It is separate from the timeout given when
    /// the connection was made.
    /// </summary>
    public Task<IApplicationInformation> AskApplicationInformation(PlcCommunicationSession session, TimeSpan sessionTimeout, CancellationToken cancellation) =>
        Connection(session).AskApplicationInformation(sessionTimeout, cancellation);

    private static IBasePLCCommunicationSession Connection(PlcCommunicationSession session) =>
        session?.BasePLCCommunicationSession ?? throw new WrongSessionException();

    private static void CheckPort(int port)
    {
        // IPEndPoint.MinPort is 0 and MaxPort is 65535, so ports 0 and 65536 both throw and port
        // 80 passes.
        if (port is < IPEndPoint.MinPort + 1 or > IPEndPoint.MaxPort)
            throw new WrongInputDataException(Strings.PlcCommIpPortOutOfRangeExceptionMessage);
    }
}
