/*
 * Checking tasks. Verifying a task checks it against the project's programs (a link to a program
 * the project lacks becomes invalid, ProgramLinkBecameInvalidEvent, and valid again once it is
 * back, ProgramLinkBecomeValidEvent) and its settings against their ranges; a task with problems
 * has errors (ComponentErrorDetectedEvent, ComponentErrorFixedEvent when they are gone). Building
 * the tasks of a task manager verifies each of them and answers all their problems, each headed
 * by its task's name: none means the tasks can be built.
 */
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Application;

internal sealed class VerifyTaskService(IRepositoryAgent<Program> programs, TaskChanges changes) : IVerifyTaskService
{
    public async Task<Result<ImmutableArray<string>>> Handle(VerifyTask command)
    {
        IReadOnlySet<string> known = (await programs.LoadAll()).Select(program => program.InstanceName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var problems = ImmutableArray<string>.Empty;
        var verified = await changes.Change(command.TaskUId, task =>
        {
            problems = task.Verify(known);
            return Prelude.Ok();
        });
        return verified.Map(_ => problems);
    }
}

internal sealed class BuildTaskService(
    IRepositoryAgent<TaskManagerAggregate> taskManagers,
    IRepositoryAgent<TaskAggregate> tasks,
    IVerifyTaskService verifyTask) : IBuildTaskService
{
    public async Task<Result<ImmutableArray<string>>> Handle(BuildTask command)
    {
        if (await taskManagers.Load(command.ManagerUId) is not { } manager)
            return new InvalidOperationException(string.Format(Texts.TaskManagerNotFound, command.ManagerUId));

        var problems = ImmutableArray.CreateBuilder<string>();
        foreach (var taskUId in manager.CreateSnapshot().TaskUIds)
        {
            var name = (await tasks.Load(taskUId))?.Name ?? taskUId.ToString();
            var verified = await verifyTask.Handle(new VerifyTask(taskUId));
            if (verified.IsFailed)
                problems.Add($"{name}: {verified.Error.Message}");
            else
                problems.AddRange(verified.Value.Select(problem => $"{name}: {problem}"));
        }

        return problems.ToImmutable();
    }
}
