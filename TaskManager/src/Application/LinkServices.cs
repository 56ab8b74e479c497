/*
 * The jobs on a task's program links and parameters. Linking checks that the project has the
 * programs, links them at their execution orders and raises ProgramsLinkedToTaskEvent; unlinking
 * raises ProgramUnlinkedFromTaskEvent; moving a link raises ProgramLinkOrderChangedEvent. The
 * links the project holds are taken over without events. Each link change is followed by
 * verification (a link becomes valid or invalid, errors are found or fixed). A parameter (type,
 * period, priority) is changed after its value is checked.
 */
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application;

internal sealed class LinkProgramsToTaskService(
    IRepositoryAgent<Program> programs,
    IVerifyTaskService verifyTask,
    TaskChanges changes) : ILinkProgramsToTaskService
{
    public async Task<Result<Unit>> Handle(LinkProgramsToTask command)
    {
        var known = (await programs.LoadAll()).Select(program => program.InstanceName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (command.ProgramNames.FirstOrDefault(name => !known.Contains(name)) is { } missing)
            return new InvalidOperationException(string.Format(Texts.ProgramNotFound, missing));

        var linked = await changes.Change(command.TaskUId, task => task.LinkPrograms(command.ProgramNames, command.ExecutionOrders));
        return await linked.Bind(_ => Verified(command.TaskUId));
    }

    public async Task<Result<Unit>> Handle(TakeProjectLinks command) =>
        await changes.Change(command.TaskUId, task =>
        {
            task.TakeLinksFromProject(command.ProgramLinks);
            return Prelude.Ok();
        });

    private async Task<Result<Unit>> Verified(Guid taskUId) =>
        (await verifyTask.Handle(new VerifyTask(taskUId))).Map(_ => Unit.Default);
}

internal sealed class UnlinkProgramFromTaskService(IVerifyTaskService verifyTask, TaskChanges changes) : IUnlinkProgramFromTaskService
{
    public async Task<Result<Unit>> Handle(UnlinkProgramFromTask command)
    {
        var unlinked = await changes.Change(command.TaskUId, task => task.UnlinkProgram(command.ProgramName));
        return await unlinked.Bind(async _ => (await verifyTask.Handle(new VerifyTask(command.TaskUId))).Map(_ => Unit.Default));
    }
}

internal sealed class ChangeTaskParameterService(IVerifyTaskService verifyTask, TaskChanges changes) : IChangeTaskParameterService
{
    public async Task<Result<Unit>> Handle(ChangeTaskParameter command)
    {
        var changed = await changes.Change(command.TaskUId, task => task.ChangeParameter(command.Parameter, command.Value));
        return await changed.Bind(async _ => (await verifyTask.Handle(new VerifyTask(command.TaskUId))).Map(_ => Unit.Default));
    }

    public Task<Result<Unit>> Handle(ChangeProgramLinkOrder command) =>
        changes.Change(command.TaskUId, task => task.MoveProgramLink(command.ProgramName, command.NewOrder));
}
