/*
 * The job of a command that is one change of the project: an optional check (a refusal goes to the
 * error agent and fails the job), the change (the pivot), the bus events of the change, the
 * reply. Remove, rename, sync name, link and unlink run through it.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class ProjectUpdateSaga : ProjectOrchestrator
{
    private readonly Func<bool, Task> _reply;

    public ProjectUpdateSaga(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        Func<Project, Result<Unit>> change,
        Func<bool, Task> reply,
        CompletionHeader header,
        Func<Task<Result<Unit>>>? check = null) : base(errorHandler, logAgent, projectRepository, messageBus, header)
    {
        _reply = reply;

        if (check is not null)
            AddReadOnlyStep("CheckChange", async () =>
            {
                var result = await check();
                if (result.IsOk)
                {
                    await ContinueSaga();
                    return;
                }

                await ErrorHandler.Send(result.Error);
                await RejectSaga(result.Error.Message);
            });
        AddPivotingStep("ChangeProject", () => ChangeProject(change));
        AddRepeatableStep(nameof(PublishEvents), PublishEvents);
    }

    protected override Task Reply(bool isFailure) => _reply(isFailure);
}
