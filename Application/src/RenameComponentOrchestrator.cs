/*
 * Renames one component in a single pivoting step. A failed reply compensates the saga instead of
 * failing it, and success completes it. On failure or compensation, the sender is told to cancel
 * name editing for the component and then the header is completed. On success, only the header is
 * completed.
 */
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using Application.Messages.ProjectTree;
using FunctionalProgramming;
using AgentModel;
using MessageBus;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace Application;

internal class RenameComponentOrchestrator : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly RenameComponentContext _context;

    public RenameComponentOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        RenameComponentContext context) : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _context = context;

        AddPivotingStep(nameof(RenameComponent), RenameComponent);
    }
    
    private Task RenameComponent()
    {
        // Unlike the other commands in these orchestrators, this one receives the reply channel
        // itself rather than a return-address header built from it.
        return _messageBus.Send(
            new RenameComponentCommand(
                _context.ComponentUId, 
                _context.PluginUrn,
                _context.NewName,
                _returnAddress.CreateSingleMessageChannel<RenameComponentResult>(
                    result => result.IsFailure 
                        ? CompensateSaga() 
                        : ContinueSaga())));
    }
    
    protected override Task OnSagaCompleted()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }

    /// <summary>
    /// Failure and compensation take the same path, so the editor is reset to its previous name
    /// whichever way the rename ends without success.
    /// </summary>
    protected override Task OnSagaFailed()
    {
        return _context.Sender
            .Send(new CancelNameEditing(_context.ComponentUId))
            .Then(() => _context.Header.Complete());
    }
    
    protected override Task OnSagaCompensated()
    {
        return _context.Sender
            .Send(new CancelNameEditing(_context.ComponentUId))
            .Then(() => _context.Header.Complete());
    }
}
