/*
 * Contract for creating a link-program-to-task orchestrator, either from a chosen task name or
 * from a dragged program name.
 */
using AgentModel.Implementations.Saga;

namespace Application.LinkProgramToTaskSaga;

public interface ILinkProgramToTaskOrchestratorFactory
{
    IOrchestrator CreateWithProgramSelection(LinkProgramsToTaskContext context, string taskName);
    IOrchestrator CreateForLinkByDragAndDrop(LinkProgramsToTaskContext context, string programName);
}
