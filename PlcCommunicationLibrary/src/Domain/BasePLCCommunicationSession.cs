/*
 * One connection to a PLC: a JSON-RPC 2.0 client that POSTs every call to
 * http://<address>:<port>/ with positional parameters, the session id first once logged in. It
 * owns the HttpClient, the session id and the debug, file and symbol services that share them,
 * and implements the session commands. The method names of these commands are fixed here and
 * answered by the PLC stand-in (stubs/PlcStandIn):
 *   login [user, password]            -> {id, timeout}
 *   logout [sid]
 *   getinfo []                        -> {model, version, hostname, application_status, modification}
 *   getappstate [sid]                 -> {State: 1 running, 0 stopped}
 *   getautorun [sid]                  -> {AutorunStatus: 1 on, 0 off}
 *   setautorun [sid, 1|0]
 *   run [sid], stop [sid]             (the application, without debugging)
 *   getappinfo [sid]                  -> {TargetName, TargetVersion, TargetID, DeviceID, SerialNumber,
 *                                         ProjectName, ProjectID, ProjectRevision, ProjectExtraInformation}
 *   setappoption [sid, option, value], getappoption [sid, option] -> {value}
 *   wink [sid]
 * A command succeeds when its reply's result.result is "Success". A reply's error.code maps to
 * WrongCredtionalException (10), SingleSessionViolationException (11), WrongSessionException (12)
 * or ExecuteCommandException(code). A client timeout or an unreachable PLC gives
 * CommunicationTimeoutException; the caller's own cancellation stays an OperationCanceledException.
 */
using System.Net;
using System.Net.Http.Json;
using PlcCommunicationLibrary.Domain.DebugSvc;
using PlcCommunicationLibrary.Domain.FileService;
using PlcCommunicationLibrary.Domain.HotReload;
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;

namespace PlcCommunicationLibrary.Domain;

internal sealed class BasePLCCommunicationSession : IBasePLCCommunicationSession, IDisposable
{
    internal const int WrongCredentialsErrorCode = 10;
    internal const int SessionBusyErrorCode = 11;
    internal const int WrongSessionErrorCode = 12;

    private const string Success = "Success";
    private const int Running = 1;

    private static int _lastRequestId;

    public BasePLCCommunicationSession(IPAddress address, int port, TimeSpan timeout)
    {
        SocketsHttpHandler = new SocketsHttpHandler { ConnectTimeout = timeout };
        TheHttpClient = new HttpClient(SocketsHttpHandler) { Timeout = timeout };
        ServerConnectionPoint = new UriBuilder(Uri.UriSchemeHttp, address.ToString(), port, "/").Uri.ToString();
        BaseDebug = new BaseDebugService(this);
        BaseFileService = new BaseFilesService(this);
        BaseSymbolRoot = new ServiceSymbols.BaseSymbolRoot(this);
    }

    public HttpClient TheHttpClient { get; init; }
    public SocketsHttpHandler SocketsHttpHandler { get; init; }
    public int SessionId { get; set; }
    public string ServerConnectionPoint { get; init; }
    public IBaseDebugService BaseDebug { get; init; }

    /// <summary>
    /// No hot-reload call exists yet, so a connection has no hot-reload service.
    /// </summary>
    public IBaseHotReloadService BaseHotReload { get; init; } = null!;
    public IBaseFilesService BaseFileService { get; init; }
    public IBaseSymbolsRoot BaseSymbolRoot { get; init; }

    /// <summary>
    /// The JSON-RPC 2.0 request body: {"jsonrpc":"2.0","method":…,"params":[…],"id":n}.
    /// </summary>
    public HttpContent MakeContentWithArray(string method, List<object> args) =>
        JsonContent.Create(new { jsonrpc = "2.0", method, @params = args, id = Interlocked.Increment(ref _lastRequestId) });

    /// <summary>
    /// Logs in, then checks that the PLC is the expected target (see CheckDevice); a PLC that is
    /// not is logged out again before the exception is thrown.
    /// </summary>
    public async Task<PlcCommunicationSession> Login(string Username, string Password, DeviceInfo deviceInfo, CancellationToken cancellation)
    {
        var reply = await Post<InternalLoginResult>("login", [Username, Password], cancellation);
        ThrowOnError(reply.Error?.Code);
        var login = reply.result ?? throw new CommunicationException(Strings.PlcCommUnExpLoginResponseExceptionMessage);
        if (login.Id == 0) throw new CommunicationException(Strings.PlcCommUnexpectedIdNullExceptionMessage);
        SessionId = login.Id;

        try
        {
            await CheckDevice(deviceInfo, cancellation);
        }
        catch
        {
            try { await Logout(CancellationToken.None); } catch { /* the check's exception is the one to report */ }
            throw;
        }

        return new PlcCommunicationSession { BasePLCCommunicationSession = this };
    }

    /// <summary>
    /// Ends the session on the PLC; afterwards the session id is 0, so every further call of this
    /// connection throws WrongSessionException, and the connection is closed.
    /// </summary>
    public async Task Logout(CancellationToken cancellation)
    {
        await Command("logout", [SessionId], cancellation);
        SessionId = 0;
        Dispose();
    }

    /// <summary>
    /// Asks the PLC for its info; needs no session.
    /// </summary>
    public async Task<IPlcInfo> IsConnected(CancellationToken cancellation)
    {
        var info = (await Post<CallGetInfo>("getinfo", [], cancellation)).result
                   ?? throw new CommunicationException(Strings.PlcCommExecuteCommandExceptionMessageBadResult);
        return new PlcInfo(info.hostname, info.model, info.version, info.application_status, info.modification);
    }

    public async Task<bool> HasRunnedApplication(CancellationToken cancellation) =>
        (await Command("getappstate", [SessionId], cancellation)).State == Running;

    public async Task<bool> IsAutorunMode(CancellationToken cancellation) =>
        (await Command("getautorun", [SessionId], cancellation)).AutorunStatus == Running;

    public Task SetAutorunMode(bool AutoRunMode, CancellationToken cancellation) =>
        Command("setautorun", [SessionId, AutoRunMode ? 1 : 0], cancellation);

    public Task RunWithoutDebug(CancellationToken cancellation) => Command("run", [SessionId], cancellation);

    public Task StopWithoutDebug(CancellationToken cancellation) => Command("stop", [SessionId], cancellation);

    public Task SetApplicationOption(string option, string value, CancellationToken cancellation) =>
        Command("setappoption", [SessionId, option, value], cancellation);

    public async Task<string> GetApplicationOption(string option, CancellationToken cancellation) =>
        (await Command("getappoption", [SessionId, option], cancellation)).value ?? string.Empty;

    /// <summary>
    /// The reply must come within sessionTimeout, else CommunicationTimeoutException.
    /// </summary>
    public async Task<IApplicationInformation> AskApplicationInformation(TimeSpan sessionTimeout, CancellationToken cancellation)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        timeout.CancelAfter(sessionTimeout);
        try
        {
            var info = await Command("getappinfo", [SessionId], timeout.Token);
            return new ApplicationInformation(info.ProjectID, info.ProjectRevision);
        }
        catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
        {
            throw new CommunicationTimeoutException();
        }
    }

    public Task Wink(CancellationToken cancellation) => Command("wink", [SessionId], cancellation);

    public void Dispose() => TheHttpClient.Dispose();

    /// <summary>
    /// Each expected value that is not blank must equal what the PLC reports, unless the PLC
    /// reports nothing for it: the modification from getinfo, target id and version from getappinfo.
    /// </summary>
    private async Task CheckDevice(DeviceInfo? expected, CancellationToken cancellation)
    {
        if (!string.IsNullOrWhiteSpace(expected?.Modification)
            && !Matches(expected.Modification, (await IsConnected(cancellation)).Modification))
            throw new WrongDeviceModificationException();

        if (string.IsNullOrWhiteSpace(expected?.TargetID) && string.IsNullOrWhiteSpace(expected?.TargetVersion))
            return;
        var target = await Command("getappinfo", [SessionId], cancellation);
        if (!Matches(expected.TargetID, target.TargetID)) throw new WrongTargetIDException();
        if (!Matches(expected.TargetVersion, target.TargetVersion)) throw new WrongTargetVersionException();
    }

    private static bool Matches(string? expected, string? reported) =>
        string.IsNullOrWhiteSpace(expected) || string.IsNullOrWhiteSpace(reported) || string.Equals(expected, reported, StringComparison.Ordinal);

    /// <summary>
    /// A session command: needs a session id, fails on an error code or a result other than
    /// "Success", and returns the reply's result.
    /// </summary>
    private async Task<MethodCallStatus> Command(string method, List<object> args, CancellationToken cancellation)
    {
        if (SessionId == 0) throw new WrongSessionException();
        var reply = await Post<CallResult>(method, args, cancellation);
        ThrowOnError(reply.error?.Code);
        if (reply.result?.result != Success)
            throw new ExecuteCommandException(string.Format(Strings.PlcCommUnknownResutOfExecuteCommandException, reply.result?.result));
        return reply.result;
    }

    private async Task<T> Post<T>(string method, List<object> args, CancellationToken cancellation) where T : class
    {
        try
        {
            using var response = await TheHttpClient.PostAsync(ServerConnectionPoint, MakeContentWithArray(method, args), cancellation);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>(cancellation)
                   ?? throw new CommunicationException(Strings.PlcCommExecuteCommandExceptionMessageBadResult);
        }
        catch (Exception ex) when (ex is TaskCanceledException
                                   || ex is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError })
        {
            cancellation.ThrowIfCancellationRequested();
            throw new CommunicationTimeoutException();
        }
    }

    private static void ThrowOnError(int? code)
    {
        switch (code)
        {
            case null:
                return;
            case WrongCredentialsErrorCode:
                throw new WrongCredtionalException();
            case SessionBusyErrorCode:
                throw new SingleSessionViolationException(Strings.PlcCommSingleSessionViolationExceptionMessage);
            case WrongSessionErrorCode:
                throw new WrongSessionException();
            default:
                throw new ExecuteCommandException(code.Value);
        }
    }
}
