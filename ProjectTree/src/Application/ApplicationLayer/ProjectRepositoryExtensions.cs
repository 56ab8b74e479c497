/*
 * The calls the jobs make on the project and target repositories, as tasks: a write's callback
 * only completes the task (asynchronously), so the caller goes on outside the repository's write
 * and may use the repository again.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// Load asks the repository and awaits its answer directly. It needs no callback, unlike the writes
/// below, which go through Write.
/// </summary>
internal static class ProjectRepositoryExtensions
{
    public static Task<Option<OpenProject>> Load(this IRepositoryAgent<Project> repository) =>
        repository.Ask<Option<OpenProject>>(new LoadProject());

    /// <summary>
    /// The repository calls done with the UpdateProjectResult, and that value becomes the task's
    /// result. Callers read result.Events to tell a failed change from a successful one.
    /// </summary>
    public static Task<UpdateProjectResult> Update(this IRepositoryAgent<Project> repository, Func<Project, Result<Unit>> update) =>
        Write<UpdateProjectResult>(done => repository.Send(new UpdateProject(update, done)));

    /// <summary>
    /// Store, Reset and MarkSaved hand the repository a parameterless callback. Each one adapts it
    /// to done(Unit.Default), so the returned Task completes with no value.
    /// </summary>
    public static Task Store(this IRepositoryAgent<Project> repository, ProjectSnapshot project, string fileName) =>
        Write<Unit>(done => repository.Send(new StoreProject(project, fileName, () => done(Unit.Default))));

    public static Task Reset(this IRepositoryAgent<Project> repository) =>
        Write<Unit>(done => repository.Send(new ResetProject(() => done(Unit.Default))));

    public static Task MarkSaved(this IRepositoryAgent<Project> repository, ProjectSnapshot savedProject) =>
        Write<Unit>(done => repository.Send(new MarkProjectSaved(savedProject, () => done(Unit.Default))));

    public static Task<Option<DeviceTarget>> Load(this IRepositoryAgent<DeviceTarget> repository) =>
        repository.Ask<Option<DeviceTarget>>(new LoadDeviceTarget());

    /// <summary>
    /// The task returned here completes when the repository invokes the callback, not when send's
    /// own task ends.
    /// </summary>
    private static async Task<T> Write<T>(Func<Func<T, Task>, Task> send)
    {
        // Without asynchronous continuations, the code after the caller's await would run inside
        // TrySetResult, on the repository's callback.
        var written = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await send(result =>
        {
            // TrySetResult ignores a second invocation of the callback instead of throwing.
            written.TrySetResult(result);
            return Task.CompletedTask;
        });
        // If the repository never calls the callback, this await never ends, because Write sets no
        // timeout.
        return await written.Task;
    }
}
