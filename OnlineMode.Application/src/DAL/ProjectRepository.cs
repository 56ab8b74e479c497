/*
 * Holds at most one project snapshot in _project and serves it through the message handlers
 * registered in the constructor. Commands clear the snapshot, replace it with an empty one, or
 * rebuild a live project from it, apply an update and store a fresh snapshot. Queries read only
 * the current snapshot and return None when no project exists. So CreateNewProject must come
 * before any update. Lookups by file path ignore case and search programs, then functions, then
 * function blocks.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using OnlineMode.Application.Domain;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Messages;
using OnlineMode.Application.Messages.ProjectRepository;

namespace OnlineMode.Application.DAL;

/// <summary>
/// Project repository for Online Mode application
/// </summary>
internal class ProjectRepository : RepositoryAgent<OnlineMode.Application.Domain.Project.Project, Guid>
{
    /// <summary>
    /// Stays None until CreateNewProject runs, and every query maps or binds over it, so an empty
    /// repository answers None rather than an empty result.
    /// </summary>
    Option<ProjectSnapshot> _project;
    readonly IAgent<Exception> _errorHandler;

    public ProjectRepository(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;

        RegisterHandler<ResetRepository>(Handle);
        RegisterHandler<CreateNewProject>(Handle);
        RegisterHandler<UpdateProject>(Handle);

        RegisterAskHandler<LoadAllDebuggableComponentFilePaths, Option<FList<string>>>(Handle);
        RegisterAskHandler<LoadComponentUIdByFilePath, Option<Guid>>(Handle);
        RegisterAskHandler<LoadDebuggableComponentByFilePath, Option<DebuggableComponent>>(Handle);
        RegisterAskHandler<LoadProgramFilePathsByNames, Option<FList<string>>>(Handle);
        RegisterAskHandler<LoadProgramByComponentUId, Option<Domain.Project.Program>>(Handle);
        RegisterAskHandler<LoadFileNameByComponentUId, Option<string>>(Handle);
    }

    /// <summary>
    /// After a reset, queries return None and UpdateProject fails until a new project is created.
    /// </summary>
    Task Handle(ResetRepository c) =>
        Task.CompletedTask
            .Then(() => _project = Prelude.None)
            .Then(() => c.OnSuccess(Unit.Default));

    /// <summary>
    /// Replaces any existing project with one that has a fresh random id and three empty lists.
    /// </summary>
    Task Handle(CreateNewProject c) =>
        Task.CompletedTask
            .Then(() => _project = new ProjectSnapshot(
                Guid.NewGuid(),
                FList.Empty,
                FList.Empty,
                FList.Empty))
            .Then(() => c.OnSuccess(Unit.Default));

    /// <summary>
    /// The update is all-or-nothing. With no snapshot, ThrowIfNone raises
    /// InvalidOperationException, and if the update itself throws, the exception goes to the error
    /// handler and the stored snapshot is left unchanged. Only on success is the snapshot replaced,
    /// then recorded events are sent through the optional handler, then success is reported.
    /// </summary>
    Task Handle(UpdateProject c) =>
        Prelude.TryCatch(() =>
            _project.ThrowIfNone<InvalidOperationException>()
                .Map(snapshot => new OnlineMode.Application.Domain.Project.Project(snapshot))
                .Tap(project => c.Update(project))
                .Unwrap())
        .Match(
            project => Task.CompletedTask
            .Then(() => _project = project.CreateSnapshot())
            .Then(() => c.Handler.Tap(handler => handler.SendAllRecordedEvents(project)))
            .Then(() => c.OnSuccess(Unit.Default)),
            ex => _errorHandler.Send(ex).Then(() => c.OnFailure()));

    /// <summary>
    /// Paths come in the order programs, functions, function blocks, and duplicate paths are kept.
    /// </summary>
    Option<FList<string>> Handle(LoadAllDebuggableComponentFilePaths c) =>
        _project
            .Map(project => project.Programs
                .Select(p => p.FilePath)
                .Concat(project.Functions.Select(f => f.FilePath))
                .Concat(project.FunctionBlocks.Select(f => f.FilePath))
            );

    /// <summary>
    /// The first match wins, so a path shared by a program and a function yields the program's id.
    /// </summary>
    Option<Guid> Handle(LoadComponentUIdByFilePath c) =>
        _project
            .Bind(project => (project.Programs.FirstOrDefault(p => string.Equals(p.FilePath, c.FilePath, StringComparison.OrdinalIgnoreCase))
                ?.Component.ComponentUId).AsOption()
                .OrElse(() => (project.Functions.FirstOrDefault(f=> string.Equals(f.FilePath, c.FilePath, StringComparison.OrdinalIgnoreCase))?.Component.ComponentUId).AsOption())
                .OrElse(() => (project.FunctionBlocks.FirstOrDefault(f=> string.Equals(f.FilePath, c.FilePath, StringComparison.OrdinalIgnoreCase))?.Component.ComponentUId).AsOption()));

    Option<DebuggableComponent> Handle(LoadDebuggableComponentByFilePath c) =>
        _project
            .Bind(project => (project.Programs.FirstOrDefault(p => string.Equals(p.FilePath, c.FilePath, StringComparison.OrdinalIgnoreCase))
                ?.Component).AsOption()
                .OrElse(() => (project.Functions.FirstOrDefault(f=> string.Equals(f.FilePath, c.FilePath, StringComparison.OrdinalIgnoreCase))?.Component).AsOption())
                .OrElse(() => (project.FunctionBlocks.FirstOrDefault(f=> string.Equals(f.FilePath, c.FilePath, StringComparison.OrdinalIgnoreCase))?.Component).AsOption()));

    /// <summary>
    /// Uses the supplied collection's Contains, so its comparison rules apply, and names with no
    /// matching program are skipped.
    /// </summary>
    Option<FList<string>> Handle(LoadProgramFilePathsByNames c) =>
        _project.Map(project => project.Programs
            .Choose(program => Prelude.Some(program.FilePath)
                .Where(_ => c.ProgramInstanceNames.Contains(program.InstanceName))));

    /// <summary>
    /// Searches programs only, and SingleOrDefault throws InvalidOperationException when two
    /// programs share the id.
    /// </summary>
    Option<Domain.Project.Program> Handle(LoadProgramByComponentUId c) =>
        _project.Bind(project =>
            project.Programs.SingleOrDefault(program => program.Component.ComponentUId == c.ComponentUId).AsOption());

    /// <summary>
    /// Each kind is searched with SingleOrDefault, so duplicate ids within one kind throw, and
    /// across kinds the earlier kind wins.
    /// </summary>
    Option<string> Handle(LoadFileNameByComponentUId c) =>
        _project.Bind(project =>
            (project.Programs.SingleOrDefault(program => program.Component.ComponentUId == c.ComponentUId)?.FilePath).AsOption()
                .OrElse(() => (project.Functions.SingleOrDefault(function => function.Component.ComponentUId == c.ComponentUId)?.FilePath).AsOption())
                .OrElse(() => (project.FunctionBlocks.SingleOrDefault(functionBlock => functionBlock.Component.ComponentUId == c.ComponentUId)?.FilePath).AsOption()));

}
