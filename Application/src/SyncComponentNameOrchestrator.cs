/*
 * Renames a component through the project tree, then brings its editor forward.
 * SyncComponentNameContext carries the component's UId and plugin URN, the new name, the project
 * tree presenter and the caller's completion header. On success the tree icon is reset and the
 * name is marked as synced before the header is completed. On failure only the header is
 * completed, so the caller is answered either way.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using System;
using System.Threading.Tasks;
using UniformResourceName;

namespace Application;

/// <summary>
/// Holds the inputs for one rename. Being a struct, it is copied into the orchestrator when passed
/// to the constructor.
/// </summary>
public readonly struct SyncComponentNameContext
{
    public SyncComponentNameContext(Guid componentUId, Urn pluginUrn, string newName, IAgent projectTreePresenter,
        CompletionHeader header)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        NewName = newName;
        ProjectTreePresenter = projectTreePresenter;
        Header = header;
    }

    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
    public string NewName { get; }
    public IAgent ProjectTreePresenter { get; }
    public CompletionHeader Header { get; }
}

internal partial class SyncComponentNameOrchestrator : Orchestrator
{
    private readonly MessageBus.IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent _documentDock;
    private readonly SyncComponentNameContext _context;

    public SyncComponentNameOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        MessageBus.IMessageBus messageBus,
        IReturnAddress returnAddress,
        [InjectAgentAttribute(InjectingAgentType.CustomDocumentDock)]
        IAgent documentDock,
        SyncComponentNameContext context)
        : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _documentDock = documentDock;
        _context = context;

        AddPivotingStep(nameof(SyncComponentName), SyncComponentName, null);
        AddRepeatableStep(nameof(OpenComponentEditor), OpenComponentEditor);
    }

    private Task OpenComponentEditor()
    {
        // Both callbacks of ActivateOrOpenTab do nothing, so the saga continues after the message
        // is sent, whatever the dock does with it.
        return _documentDock
            .Send(new Messages.ActivateOrOpenTab(_context.ComponentUId, _context.PluginUrn, _ => Task.CompletedTask,
                () => Task.CompletedTask))
            .Then(ContinueSaga);
    }

    protected override Task OnSagaCompleted()
    {
        // Then chains the sends so the icon reset, the synced mark and the header completion
        // happen one after another.
        return _context.ProjectTreePresenter
            .Send(Messages.ProjectTree.UpdateProjectTreeItemIcon.AsDefault(_context.ComponentUId))
            .Then(() => _context.ProjectTreePresenter
                .Send(new Messages.ProjectTree.MarkComponentNameAsSynced(_context.ComponentUId)))
            .Then(() => _context.Header.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }

    private Task HandleSyncComponentNameResult(SyncComponentNameResult result)
    {
        // Maps a SyncComponentNameResult onto the saga: failure fails it, and anything else
        // continues it.
        return result.IsFailure ? SagaFailure() : ContinueSaga();
    }

    private SyncComponentNameCommand Command(ReturnAddressHeader<SyncComponentNameResult> header)
    {
        // Builds the rename command from the context, using the return-address header the caller
        // supplies.
        return new SyncComponentNameCommand(_context.ComponentUId, _context.PluginUrn, _context.NewName, header);
    }
}
