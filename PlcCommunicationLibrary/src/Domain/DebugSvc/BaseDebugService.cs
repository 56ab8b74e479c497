/*
 * Each debug operation of a controller program runs as one JSON POST to the session's
 * ServerConnectionPoint, carrying a command name and a positional argument list whose first entry
 * is always the session id. Every method checks that the session has an endpoint, an HttpClient
 * and a nonzero id, then sends the request and parses the reply as CallResult. Any result text
 * other than exactly "Success" counts as failure. Transport failures are translated the same way
 * everywhere: caller cancellation wins, client timeouts and connection errors become
 * CommunicationTimeoutException, and everything else propagates unchanged.
 */
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.ServiceDebug;
using System.Buffers.Text;
using System.Net.Http.Json;
using System.Text;

namespace PlcCommunicationLibrary.Domain.DebugSvc;

/// <summary>
/// Holds no state besides the session it is given, so calls carry nothing from one to the next on
/// this side; whether a command fits the current debug state is decided by the controller and
/// reported through the result text.
/// </summary>
internal class BaseDebugService : IBaseDebugService
{
    /// <summary>
    /// Takes the session without checking it; a null or incomplete session is rejected only when a
    /// method is called.
    /// </summary>
    public BaseDebugService(IBasePLCCommunicationSession _session)
    {
        Session = _session;
    }
    /// <summary>
    /// Init-only, so a service always talks to the same session object, but the endpoint, client
    /// and id are read fresh from it on every call.
    /// </summary>
    private IBasePLCCommunicationSession Session { get; init; }
    /// <summary>
    /// Sends "startdebug" with only the session id and returns normally only when the controller
    /// answers "Success".
    /// </summary>
    public async Task StartDebug(CancellationToken cancellationToken)
    {
        // The guard runs outside the try block, so a missing endpoint, a missing client or a
        // session id of 0 surfaces as WrongSessionException and is never turned into a timeout.
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            // The request body comes from BasePLCCommunicationSession.MakeContentWithArray, which
            // takes the command name and the argument list in the order the controller reads them.
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("startdebug",
                        new List<object>() { Session?.SessionId ?? 0 }), cancellationToken)!;
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            // The comparison is exact and case-sensitive, so "success" or a missing result both
            // lead to the throw, carrying the controller's text or "Unknown Error".
            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
        }
        catch (Exception ex)
        {
            // If the caller's token was cancelled, an OperationCanceledException replaces whatever
            // was caught, so caller cancellation is never reported as a timeout.
            cancellationToken.ThrowIfCancellationRequested();
            // With the token not cancelled, a TaskCanceledException means the HttpClient gave up
            // on its own timeout, and ConnectionError means the endpoint could not be reached;
            // both become CommunicationTimeoutException. Because && binds tighter than ||, the
            // HttpRequestError test applies only to HttpRequestException.
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();

            // A bare throw keeps the original stack trace for JSON errors, the failed-result
            // exception and everything else not mapped above.
            throw;
        }
    }
    /// <summary>
    /// Asks for the listed variables in one frame; FrameID defaults to -1 and is passed through
    /// unchanged, so any meaning of -1 is the controller's.
    /// </summary>
    public async Task<IReadOnlyCollection<DebugVariable>> GetVariables(
        IReadOnlyCollection<string> AskingVariablesList, int FrameID = -1,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("getdebugvariables",
                        new List<object>() { Session?.SessionId ?? 0, FrameID, AskingVariablesList }), cancellationToken)!;
            var rawVariablesPart = await TheResponseMessage.Content.ReadAsByteArrayAsync(cancellationToken);
            var responseText = Encoding.UTF8.GetString(rawVariablesPart);
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            // A missing result is replaced by "notSuccess" so it fails the test; unlike most
            // methods here, this failure is raised as a CommunicationException.
            if ((theResp?.result?.result ?? "notSuccess") != "Success")
            {
                throw new CommunicationException(theResp?.result?.result ?? "Unknown Error");
            }


            // A successful reply without a Variables list yields an empty read-only collection
            // rather than null.
            return theResp?.result?.Variables ??
                                     new List<DebugVariable>().ToArray().AsReadOnly();
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// FramesDeepMax is sent as the second argument; nothing on this side limits or checks it.
    /// </summary>
    public async Task<ProcessInfo> GetDebugProcessInfo(int FramesDeepMax, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("getprocessinfo",
                        new List<object>() { Session?.SessionId ?? 0, FramesDeepMax }), cancellationToken)!;
            var rawVariablesPart = await TheResponseMessage.Content.ReadAsByteArrayAsync(cancellationToken);
            var responseText = Encoding.UTF8.GetString(rawVariablesPart);
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
            // Even after "Success", a reply lacking ProcessInformation throws, and its message is
            // then the result text itself, "Success".
            return theResp?.result?.ProcessInformation ??
                                     throw new Exception(theResp?.result?.result ?? "Unknown Error");
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// Sends "stopdebug" with the session id; the session object itself is not changed here.
    /// </summary>
    public async Task StopDebug(CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("stopdebug",
                        new List<object>() { Session?.SessionId ?? 0 }), cancellationToken)!;
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// Arguments go out as session id, file name, line number, the reverse of this method's
    /// parameter order. Returns the controller's BreakPointID, or -1 when a successful reply omits
    /// it, so callers must treat -1 as having no id.
    /// </summary>
    public async Task<int> SetBreakPointByPos(int LineNumber, string fullFileName, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("setbreakpointbypos",
                        new List<object>() { Session?.SessionId ?? 0, fullFileName, LineNumber }), cancellationToken)!;
            var rawVariablesPart = await TheResponseMessage.Content.ReadAsByteArrayAsync(cancellationToken);
            var responseText = Encoding.UTF8.GetString(rawVariablesPart);
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
            return theResp?.result?.BreakPointID ?? -1;
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// Same flow as SetBreakPointByPos, but the breakpoint is addressed by the EntryPoint name
    /// instead of file and line; the -1 fallback for a missing id applies here too.
    /// </summary>
    public async Task<int> SetBreakPointByName(string EntryPoint, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("setbreakpointbyname",
                        new List<object>() { Session?.SessionId ?? 0, EntryPoint }), cancellationToken)!;
            var rawVariablesPart = await TheResponseMessage.Content.ReadAsByteArrayAsync(cancellationToken);
            var responseText = Encoding.UTF8.GetString(rawVariablesPart);
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
            return theResp?.result?.BreakPointID ?? -1;
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// Asks the controller to clear the breakpoint with this id; the return value is only ever
    /// true, since every failure is an exception.
    /// </summary>
    public async Task<bool> ResetBreakPoint(int id, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("resetbreakpoint",
                        new List<object>() { Session?.SessionId ?? 0, id }), cancellationToken)!;
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }

            return true;
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// The DebugStep enum goes out as its integer value, so renumbering or reordering its members
    /// changes what the controller receives; ThreadNum follows as the third argument.
    /// </summary>
    public async Task DebugStep(DebugStep step, int ThreadNum, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("debugstep",
                        new List<object>() { Session?.SessionId ?? 0, (int)step, ThreadNum }), cancellationToken)!;

            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// Returns the locations in fullFileName that the controller reports as valid breakpoint
    /// places.
    /// </summary>
    public async Task<IReadOnlyCollection<BreakPointLocation>> GetValidBreakPoints(string fullFileName, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("getvalidbreakpoints",
                        new List<object>() { Session?.SessionId ?? 0, fullFileName }), cancellationToken)!;
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
            // Reaching this line means result.result was "Success", so result is non-null and the
            // plain member access cannot throw; a missing list becomes an empty one.
            return theResp?.result.PossibleBPplaces ?? new List<BreakPointLocation>().AsReadOnly();
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// The controller returns the value as Base64 text in binary_0, which is decoded here to raw
    /// bytes.
    /// </summary>
    public async Task<byte[]> GetOneVariableValue(string VarName, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("debuggetonevariable",
                        new List<object>() { Session?.SessionId ?? 0, VarName }), cancellationToken)!;
            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
            // A success reply without binary_0 throws CommunicationException with the bad-data
            // message; malformed Base64 makes Convert throw FormatException, which the catch
            // passes on unchanged.
            var base64String = theResp?.result.binary_0 ?? throw new CommunicationException(Properties.Strings.PlcCommExecuteCommandExceptionMessageBadData);
            return Convert.FromBase64String(base64String);
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    /// <summary>
    /// Sends Name and then Value as Base64 text after the session id; returns true or throws.
    /// </summary>
    public async Task<bool> SetOneVariableValue(string Name, byte[] Value, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient is null || Session?.SessionId == 0)
            throw new WrongSessionException();

        // In-place Base64 needs room for ceil(n/3)*4 bytes for n input bytes, and eight times n
        // always covers that: for 5 bytes the buffer is 40 bytes and the encoded text takes 8,
        // ending in one '='. An empty Value gives a zero-length buffer and an empty string.
        var destination = new byte[Value.Length * 8];

        // The raw bytes must sit at the start of the buffer because EncodeToUtf8InPlace reads them
        // from there and overwrites them with the encoded text.
        Value.CopyTo(destination, 0);
        // Encoding runs before the try block, so errors here are not mapped to timeouts; only the
        // first encodedLength bytes are turned into the string that is sent.
        Base64.EncodeToUtf8InPlace(destination.AsSpan(), Value.Length, out var encodedLength);

        try
        {
            using var TheResponseMessage =
            await Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ?? throw new WrongSessionException(),
                 (HttpContent)(Session as BasePLCCommunicationSession)?.MakeContentWithArray("debugsetonevariable",
                        new List<object>() { Session?.SessionId ?? 0, Name, Encoding.UTF8.GetString(destination, 0, encodedLength) }), cancellationToken)!;

            var theResp = await TheResponseMessage.Content.ReadFromJsonAsync<CallResult>(cancellationToken);

            if (theResp?.result?.result != "Success")
            {
                throw new Exception(theResp?.result?.result ?? "Unknown Error");
            }
            return true;
        }
        catch (Exception ex)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || ex is HttpRequestException hre &&
                hre.HttpRequestError == HttpRequestError.ConnectionError)
                throw new CommunicationTimeoutException();
            throw;
        }
    }
}
