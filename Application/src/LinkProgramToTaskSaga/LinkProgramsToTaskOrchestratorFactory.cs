/*
 * Builds orchestrators that link programs to a task. Each call creates a new
 * LinkProgramsToTaskOrchestrator from the injected error handler, logger, message bus and return
 * address plus the caller's context, then sets it up for one way of starting the link before
 * returning it.
 */
using System;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;

namespace Application.LinkProgramToTaskSaga;

internal class LinkProgramsToTaskOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logger,
    IMessageBus messageBus,
    IReturnAddress returnAddress
) : ILinkProgramToTaskOrchestratorFactory
{
    public AgentModel.Implementations.Saga.IOrchestrator CreateWithProgramSelection(
        LinkProgramsToTaskContext context,
        string taskName
    )
    {
        // Some, Tap and Unwrap run the setup on the new instance and hand back that same instance,
        // so the caller always gets an orchestrator already set up for program selection.
        return FunctionalProgramming.Prelude.Some(
                new LinkProgramsToTaskOrchestrator(errorHandler, logger, context, messageBus, returnAddress)
            )
            .Tap(orchestrator => orchestrator.ConfigureForLinkWithProgramSelection(taskName))
            .Unwrap();
    }

    /// <summary>
    /// The same construction path as CreateWithProgramSelection, but the setup is driven by the
    /// dragged program's name rather than a task name.
    /// </summary>
    public AgentModel.Implementations.Saga.IOrchestrator CreateForLinkByDragAndDrop(
        LinkProgramsToTaskContext context,
        string programName
    )
    {
        return FunctionalProgramming.Prelude.Some(
                new LinkProgramsToTaskOrchestrator(errorHandler, logger, context, messageBus, returnAddress)
            )
            .Tap(orchestrator => orchestrator.ConfigureForLinkByDragAndDrop(programName))
            .Unwrap();
    }
}
