/*
 * Describes the session contract: the HTTP client and socket handler, the controller endpoint
 * string, a session id, and the debug, hot-reload, file and symbol services. Its async operations
 * cover login and logout, starting and stopping the application, autorun mode, application
 * options, connection and application information, and wink. Each operation takes a cancellation
 * token.
 */
using PlcCommunicationLibrary.Domain.DebugSvc;
using PlcCommunicationLibrary.Domain.FileService;
using PlcCommunicationLibrary.Domain.HotReload;
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using System.Net.Http;

namespace PlcCommunicationLibrary.Domain;


internal interface IBasePLCCommunicationSession
{
    public HttpClient TheHttpClient { get; init; }
    public SocketsHttpHandler SocketsHttpHandler { get; init; }

    /// <summary>
    /// The only property with a setter, so it can change after the session is built; every other
    /// property is fixed at initialisation.
    /// </summary>
    public int SessionId { get; set; }
    public string ServerConnectionPoint { get; init; }
    public IBaseDebugService BaseDebug { get; init; }
    public IBaseHotReloadService BaseHotReload { get; init; }
    public IBaseFilesService BaseFileService { get; init; }
    public IBaseSymbolsRoot BaseSymbolRoot { get; init; }

    Task<bool> HasRunnedApplication(CancellationToken cancellation);
    Task<bool> IsAutorunMode(CancellationToken cancellation);
    Task<Public.IPlcInfo> IsConnected(CancellationToken cancellation);
    /// <summary>
    /// Returns a PlcCommunicationSession when it completes.
    /// </summary>
    Task<PlcCommunicationSession> Login(string Username, string Password, Public.DeviceInfo deviceInfo, CancellationToken cancellation);
    Task Logout(CancellationToken cancellation);
    Task RunWithoutDebug(CancellationToken cancellation);
    Task SetApplicationOption(string option, string value, CancellationToken cancellation);
    Task<string> GetApplicationOption(string option, CancellationToken cancellation);
    Task SetAutorunMode(bool AutoRunMode, CancellationToken cancellation);
    Task StopWithoutDebug(CancellationToken cancellation);
    /// <summary>
    /// A session timeout is passed along with the cancellation token.
    /// </summary>
    Task<Public.IApplicationInformation> AskApplicationInformation(TimeSpan sessionTimeout, CancellationToken cancellation);
    Task Wink(CancellationToken cancellation);

}

/// <summary>
/// Перечень обработанных результатов при попытке сканирования подключенных к ПК PLC
/// </summary>
public enum ScanPLCResult
{
    /// <summary>
    /// Сканирования успешно выполнено
    /// </summary>
    Success = 0,
    /// <summary>
    /// Сканирование было остановлено по таймауту по окончанию сканирования устройств
    /// </summary>
    Timeout,
    /// <summary>
    /// Сканирование было отменено
    /// </summary>
    Cancelled
}
