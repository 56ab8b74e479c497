/*
 * Keeps the shared dependencies and builds a new RemoveComponentService for each removal. The
 * project tree presenter is supplied per call rather than injected, so each service shows its
 * confirmation through the presenter that asked.
 */
using AgentModel.Contract;
using DotnetApplicationSettings;
using MessageBus;

namespace Application;

internal sealed class RemoveComponentOrchestratorFactory : IRemoveComponentOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ISettingsProvider _settingsProvider;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;

    public RemoveComponentOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        ISettingsProvider settingsProvider,
        IMessageBus messageBus,
        IReturnAddress returnAddress)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _settingsProvider = settingsProvider;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
    }

    /// <summary>
    /// The returned service holds only the confirmation steps. The caller must call one of its
    /// ConfigureFor methods to add the step that actually removes something.
    /// </summary>
    public IRemoveComponentService Create(
        RemoveComponentContext context,
        IAgent projectTreePresenter)
    {
        return new RemoveComponentService(
            _errorHandler,
            _logAgent,
            _settingsProvider,
            _messageBus,
            projectTreePresenter,
            _returnAddress,
            context);
    }
}
