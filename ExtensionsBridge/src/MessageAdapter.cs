/*
 * The extensions bridge's side of the bus. When a project is created or opened
 * (InitExtensionsCommand, from the shell) it sends the library manager its InitCommand;
 * ResetExtensionsCommand sends it ResetCommand, and the configuration editor its ResetCommand,
 * and replies when both have answered. An extension not on the bus is skipped (the reset is
 * answered at once when neither is).
 */
using AgentModel.Contract;
using ConfiguratorMessages = ConfigurationEditor.Messages;
using ExtensionsBridge.Messages.CommandResults;
using ExtensionsBridge.Messages.Commands;
using LibraryManager.Messages.CommandResults;
using LibraryManager.Messages.Commands;
using MessageBus;

namespace ExtensionsBridge;

internal sealed class MessageAdapter : MessageEndPoint
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly bool _hasLibraryManager;
    private readonly bool _hasConfigurationEditor;

    public MessageAdapter(IMessageBus messageBus, IReturnAddress returnAddress, IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent, IReadOnlySet<string> extensionEndPoints)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _hasLibraryManager = extensionEndPoints.Contains(ExtensionEndPoints.EndPointName(typeof(InitCommand)));
        _hasConfigurationEditor = extensionEndPoints.Contains(ExtensionEndPoints.EndPointName(typeof(ConfiguratorMessages.Commands.ResetCommand)));

        RegisterCommandHandler<ResetExtensionsCommand>(Handle);
        RegisterCommandHandler<InitExtensionsCommand>(_ => Init());
    }

    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);

    private async Task Handle(ResetExtensionsCommand command)
    {
        // The reply goes out when the last of the extensions to reset has answered.
        var pending = (_hasLibraryManager ? 1 : 0) + (_hasConfigurationEditor ? 1 : 0);
        Task Answered() => Interlocked.Decrement(ref pending) == 0
            ? command.Header.ResultChannel.Send(new ResetExtensionsResult(false))
            : Task.CompletedTask;

        if (pending == 0)
        {
            await command.Header.ResultChannel.Send(new ResetExtensionsResult(false));
            return;
        }

        try
        {
            if (_hasConfigurationEditor)
                await _messageBus.Send(new ConfiguratorMessages.Commands.ResetCommand(_returnAddress.CreateHeader(
                    _returnAddress.CreateSingleMessageChannel<ConfiguratorMessages.CommandResults.ResetResult>(_ => Answered()))));
            if (_hasLibraryManager)
                await _messageBus.Send(new ResetCommand(_returnAddress.CreateHeader(
                    _returnAddress.CreateSingleMessageChannel<ResetResult>(_ => Answered()))));
        }
        catch (Exception exception)
        {
            await _logAgent.Send(new LogError(exception));
            await command.Header.ResultChannel.Send(new ResetExtensionsResult(true));
        }
    }

    private Task Init() =>
        _hasLibraryManager
            ? _messageBus.Send(new InitCommand(_returnAddress.CreateHeader(
                _returnAddress.CreateSingleMessageChannel<InitResult>(_ =>
                    _logAgent.Send(new LogMessage("Extension {0} initialized for the project.", ExtensionEndPoints.EndPointName(typeof(InitCommand))))))))
            : Task.CompletedTask;
}
