/*
 * The kind-specific part of adding a component: Prepare gets the new component (name, kind,
 * target component, plug-in, parent) and answers it as it goes into the project, after making
 * what it needs outside the project file. Programs, functions and function blocks get a source
 * file beside the project file (CreatePouComponentService); configurator devices get the file
 * the configuration editor keeps them in (AddConfiguratorDeviceComponentService); tasks, task
 * managers, communication interfaces and communication components live in the project file only.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.FileSystem;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public interface IComponentCreationService
{
    Task<Result<ComponentSnapshot>> Prepare(ComponentSnapshot component, OpenProject project);
}

public interface IAddNewTaskComponentService : IComponentCreationService;

public interface IAddCommunicationInterfaceService : IComponentCreationService;

public interface IAddCommunicationComponentService : IComponentCreationService;

/// <summary>
/// Ports of communication interfaces; no target component of the shipped targets makes one yet.
/// </summary>
public interface ICreatePortService;

/// <summary>
/// Components that live in the project file only: nothing to make.
/// </summary>
internal class ProjectFileComponentService : IComponentCreationService
{
    public Task<Result<ComponentSnapshot>> Prepare(ComponentSnapshot component, OpenProject project) =>
        Task.FromResult<Result<ComponentSnapshot>>(component);
}

internal sealed class AddNewTaskComponentService : ProjectFileComponentService, IAddNewTaskComponentService;

internal sealed class AddCommunicationInterfaceService : ProjectFileComponentService, IAddCommunicationInterfaceService;

internal sealed class AddCommunicationComponentService : ProjectFileComponentService, IAddCommunicationComponentService;

internal sealed class CreateTaskManagerComponentService : ProjectFileComponentService;

internal sealed class CreatePortService : ICreatePortService;

/// <summary>
/// Gives a program, function or function block the source file "&lt;Name&gt;.st" beside the
/// project file, holding the empty declaration of the POU. A file that exists already is kept as
/// it is.
/// </summary>
internal sealed class CreatePouComponentService(IFileSystemManager fileSystem) : IComponentCreationService
{
    public const string SourceFileExtension = ".st";

    public async Task<Result<ComponentSnapshot>> Prepare(ComponentSnapshot component, OpenProject project)
    {
        var fileName = component.Name + SourceFileExtension;
        var result = await Prelude.TryCatch(() => fileSystem.CreateFile(project.FullPath(fileName), SourceOf(component)));
        return result.Map(_ => component with { FileNames = [fileName] });
    }

    public static string SourceOf(ComponentSnapshot component) => component.Kind switch
    {
        ComponentKind.Program => $"PROGRAM {component.Name}\nVAR\nEND_VAR\n\nEND_PROGRAM\n",
        ComponentKind.Function => $"FUNCTION {component.Name} : BOOL\nVAR_INPUT\nEND_VAR\n\nEND_FUNCTION\n",
        _ => $"FUNCTION_BLOCK {component.Name}\nVAR_INPUT\nEND_VAR\nVAR_OUTPUT\nEND_VAR\n\nEND_FUNCTION_BLOCK\n"
    };
}
