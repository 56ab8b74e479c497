/*
 * Renames a component's file after its instance name as a two-step saga and refuses names already
 * taken. The constructor registers a read-only name check, followed by a pivoting step that sends
 * the rename command on the bus and advances or fails the saga from its reply. The header from the
 * context is completed on completion, failure and rejection alike, so the caller gets a completion
 * signal whatever the outcome.
 */
using MessageBus;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using Application.Properties;

namespace Application;

/// <summary>
/// Immutable per-request input for the rename saga; Header is what the saga completes when it ends.
/// </summary>
public readonly struct ChangeFileNameContext
{
    public ChangeFileNameContext(
        Guid componentUId,
        UniformResourceName.Urn pluginUrn,
        string componentInstanceName,
        FList<string> allComponentNames,
        AgentModel.Messages.CompletionHeader header)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        ComponentInstanceName = componentInstanceName;
        AllComponentNames = allComponentNames;
        Header = header;
    }
        
    public Guid ComponentUId { get; }
    public UniformResourceName.Urn PluginUrn { get; }
    public string ComponentInstanceName { get; }
    public FList<string> AllComponentNames { get; }
    public AgentModel.Messages.CompletionHeader Header { get; }
}

internal class ChangeFileNameByComponentNameService : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly ChangeFileNameContext _context;
    internal ChangeFileNameByComponentNameService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        ChangeFileNameContext context
    ) : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _context = context;
        
        AddReadOnlyStep(nameof(CheckNameAvailability), CheckNameAvailability);
        AddPivotingStep(nameof(ChangeFileNameByComponentName), ChangeFileNameByComponentName);
    }

    /// <summary>
    /// The comparison ignores case, so with existing names ["Motor1"] the instance name "MOTOR1" is
    /// rejected with NameAlreadyInUse and the rename command is never sent. An empty
    /// AllComponentNames list always continues.
    /// </summary>
    private Task CheckNameAvailability()
    {
        if (_context.AllComponentNames.Any(
            name => string.Equals(
                name,
                _context.ComponentInstanceName,
                StringComparison.OrdinalIgnoreCase)))
            return RejectSaga(Resources.NameAlreadyInUse);
        
        return ContinueSaga();
    }
    /// <summary>
    /// The reply arrives on a single-message channel, and Handle maps success to ContinueSaga and
    /// failure to SagaFailure.
    /// </summary>
    private Task ChangeFileNameByComponentName()
    {
        return _messageBus.Send(
            new ChangeFileNameByComponentNameCommand(
                _returnAddress.CreateSingleMessageChannel<ChangeFileNameByComponentNameResult>(r =>
                    r.Handle(ContinueSaga, SagaFailure)),
                _context.ComponentUId,
                _context.PluginUrn));
    }
    
    protected override Task OnSagaCompleted()
    {
        return Task
            .CompletedTask
            .Then(() => _context.Header.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return Task
            .CompletedTask
            .Then(() => _context.Header.Complete());
    }
    protected override Task OnSagaRejected()
    {
        return Task
            .CompletedTask
            .Then(() => _context.Header.Complete());
    }
}
