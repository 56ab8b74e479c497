/*
 * The job of ChangeFileNameByComponentNameCommand: each file of the component is renamed after the
 * component's name, keeping its folder and extension ("Program1.st" of the program "Main" becomes
 * "Main.st"); a file name in use by another file is refused. The files are renamed on disk, then
 * the component's file names in the project (the pivot; a failure renames the files back), then
 * ComponentNameChangedEvent carries the new file names.
 */
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.FileSystem;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Properties;

namespace ProjectTree.Application.ApplicationLayer.ChangeFileNameByComponentNameSaga;

/// <summary>
/// Creates one orchestrator per command, so each run keeps its own plan and project in its fields.
/// </summary>
public interface IChangeFileNameByComponentNameOrchestratorFactory
{
    IOrchestrator Create(ChangeFileNameByComponentNameCommand command, CompletionHeader header);
}

/// <summary>
/// Holds the shared services and hands them to each new orchestrator together with the command and
/// its completion header.
/// </summary>
internal sealed class ChangeFileNameByComponentNameOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IMessageBus messageBus,
    IFileSystemManager fileSystem) : IChangeFileNameByComponentNameOrchestratorFactory
{
    public IOrchestrator Create(ChangeFileNameByComponentNameCommand command, CompletionHeader header) =>
        new ChangeFileNameByComponentNameOrchestrator(errorHandler, logAgent, projectRepository, messageBus, fileSystem, command, header);
}

/// <summary>
/// PlanRenames fills _project and _renames. The steps that follow read them.
/// </summary>
internal sealed class ChangeFileNameByComponentNameOrchestrator : ProjectOrchestrator
{
    private readonly IFileSystemManager _fileSystem;
    private readonly ChangeFileNameByComponentNameCommand _command;
    /// <summary>
    /// Stays null until PlanRenames loads the project. The later steps use ! because they run only
    /// after PlanRenames called ContinueSaga.
    /// </summary>
    private OpenProject? _project;
    /// <summary>
    /// Pairs of project-relative names, e.g. ("src/Program1.st", "src/Main.st").
    /// </summary>
    private ImmutableArray<(string OldName, string NewName)> _renames = ImmutableArray<(string, string)>.Empty;

    public ChangeFileNameByComponentNameOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        IFileSystemManager fileSystem,
        ChangeFileNameByComponentNameCommand command,
        CompletionHeader header) : base(errorHandler, logAgent, projectRepository, messageBus, header)
    {
        _fileSystem = fileSystem;
        _command = command;

        // Steps are registered in the order their methods hand on through ContinueSaga: planning,
        // the disk rename with its undo, the project change, then publishing.
        AddReadOnlyStep(nameof(PlanRenames), PlanRenames);
        AddCompensableStep(nameof(RenameFiles), RenameFiles, RenameFilesBack);
        AddPivotingStep(nameof(ChangeFileNames), ChangeFileNames);
        AddRepeatableStep(nameof(PublishEvents), PublishEvents);
    }

    private async Task PlanRenames()
    {
        var project = await LoadOpenProject();
        // With no open project the saga is neither continued nor rejected here.
        if (!project.IsSome)
            return;

        _project = project.Unwrap();
        var component = _project.Project.Components.Find(c => c.UniqueId == _command.ComponentUId);
        if (component is null)
        {
            await Refuse(string.Format(Resources.ComponentNotFound, _command.ComponentUId));
            return;
        }

        // The folder and extension are kept and the component's name becomes the file name.
        // "src/Program1.st" of "Main" becomes "src/Main.st". A name without a folder gets an empty
        // folder, so "Program1.st" becomes "Main.st".
        _renames = component.FileNames
            .Select(fileName => (fileName, Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty, component.Name + Path.GetExtension(fileName))))
            .ToImmutableArray();

        // A rename that changes only case is not checked, since on a case-insensitive file system
        // the existing file would be the file itself. When nothing is found the default tuple has
        // a null NewName.
        var taken = _renames.FirstOrDefault(r =>
            !string.Equals(r.OldName, r.NewName, StringComparison.OrdinalIgnoreCase) && _fileSystem.FileExists(_project.FullPath(r.NewName)));
        if (taken.NewName is not null)
        {
            await Refuse(string.Format(Resources.FileNameAlreadyInUse, taken.NewName));
            return;
        }

        await ContinueSaga();
    }

    private async Task RenameFiles()
    {
        // The ordinal comparison still moves case-only renames and skips names that stay
        // identical.
        foreach (var (oldName, newName) in _renames.Where(r => !string.Equals(r.OldName, r.NewName, StringComparison.Ordinal)))
            _fileSystem.MoveFile(_project!.FullPath(oldName), _project.FullPath(newName));
        await ContinueSaga();
    }

    private async Task ChangeFileNames()
    {
        // A null result means the new names were set in the project. Anything else compensates,
        // which runs RenameFilesBack.
        if (await TryChangeProject(project => project.SetFileNames(_command.ComponentUId, [.. _renames.Select(r => r.NewName)])) is null)
            await ContinueSaga();
        else
            await CompensateSaga();
    }

    private async Task RenameFilesBack()
    {
        // Only files found under their new name are moved back, so files that were never moved are
        // left as they are.
        foreach (var (oldName, newName) in _renames.Where(r => !string.Equals(r.OldName, r.NewName, StringComparison.Ordinal)))
            if (_fileSystem.FileExists(_project!.FullPath(newName)))
                _fileSystem.MoveFile(_project.FullPath(newName), _project.FullPath(oldName));
        await CompensateSaga();
    }

    /// <summary>
    /// Reports the reason to the error handler as an InvalidOperationException, then rejects the
    /// saga with the same text.
    /// </summary>
    private async Task Refuse(string reason)
    {
        await ErrorHandler.Send(new InvalidOperationException(reason));
        await RejectSaga(reason);
    }

    /// <summary>
    /// Answers on the command's own result channel. The failure flag chooses AsFailure or
    /// AsSuccessfully.
    /// </summary>
    protected override Task Reply(bool isFailure) =>
        _command.Header.ResultChannel.Send(isFailure
            ? ChangeFileNameByComponentNameResult.AsFailure()
            : ChangeFileNameByComponentNameResult.AsSuccessfully());
}
