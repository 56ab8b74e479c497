/*
 * The extensions bridge's side of the bus. When a project is created or opened (ProjectTree's
 * ProjectCreatedEvent, or the first ComponentOpenedEvent since the last reset) it sends the
 * library manager its InitCommand once; ResetExtensionsCommand sends it ResetCommand and replies
 * when the library manager has answered. Without a library manager on the bus, init is skipped and
 * the reset is answered at once.
 */
using AgentModel.Contract;
using ExtensionsBridge.Messages.CommandResults;
using ExtensionsBridge.Messages.Commands;
using LibraryManager.Messages.CommandResults;
using LibraryManager.Messages.Commands;
using MessageBus;
using ProjectTree.Messages.Events;

namespace ExtensionsBridge;

internal sealed class MessageAdapter : MessageEndPoint
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly bool _hasLibraryManager;

    /// <summary>
    /// 1 once the library manager was told about the current project, 0 after a reset.
    /// </summary>
    private int _initialized;

    public MessageAdapter(IMessageBus messageBus, IReturnAddress returnAddress, IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent, IReadOnlySet<string> extensionEndPoints)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _hasLibraryManager = extensionEndPoints.Contains(ExtensionEndPoints.EndPointName(typeof(InitCommand)));

        RegisterCommandHandler<ResetExtensionsCommand>(Handle);
        RegisterEventHandler<ProjectCreatedEvent>(_ => InitOnce());
        RegisterEventHandler<ComponentOpenedEvent>(_ => InitOnce());
    }

    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);

    private async Task Handle(ResetExtensionsCommand command)
    {
        Interlocked.Exchange(ref _initialized, 0);

        if (!_hasLibraryManager)
        {
            await command.Header.ResultChannel.Send(new ResetExtensionsResult(false));
            return;
        }

        try
        {
            await _messageBus.Send(new ResetCommand(_returnAddress.CreateHeader(
                _returnAddress.CreateSingleMessageChannel<ResetResult>(_ =>
                    command.Header.ResultChannel.Send(new ResetExtensionsResult(false))))));
        }
        catch (Exception exception)
        {
            await _logAgent.Send(new LogError(exception));
            await command.Header.ResultChannel.Send(new ResetExtensionsResult(true));
        }
    }

    private Task InitOnce() =>
        _hasLibraryManager && Interlocked.Exchange(ref _initialized, 1) == 0
            ? _messageBus.Send(new InitCommand(_returnAddress.CreateHeader(
                _returnAddress.CreateSingleMessageChannel<InitResult>(_ =>
                    _logAgent.Send(new LogMessage("Extension {0} initialized for the project.", ExtensionEndPoints.EndPointName(typeof(InitCommand))))))))
            : Task.CompletedTask;
}
