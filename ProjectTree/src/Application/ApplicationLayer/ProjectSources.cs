/*
 * The source-generation step of the build: the project's components as the tree 006
 * SourceGenerator reads, the defines it needs, and the generator run on the device target's
 * package. The root device comes first, then the root's children, each with its own subtree
 * (006 attaches the top-level components to the root through the target's connectors and keeps
 * the subtrees it is given). A task holds the programs it runs, in execution order; a program that
 * a task runs appears only there, the others hang on the root (006 runs them in its system task).
 * The generator's messages go to the log.
 */
using AgentModel.Contract;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using SourceGenerator;
using SourceGenerator.Domain.Logger;
using SourceGenerator.Infrastructure;
using SourceGenerator.PublicComponents;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer;

internal static class ProjectSources
{
    /// <summary>
    /// Generates the sources of the project into folder (emptied by the caller) and answers how
    /// many files were written. The generator's errors are thrown as they are.
    /// </summary>
    public static async Task<int> Generate(ProjectSnapshot project, string projectName, DeviceTarget target, string folder,
        IAgent<LogMessage> logAgent, CancellationToken token = default)
    {
        ISourceGeneratorLibrary generator = new SourceGeneratorLibrary(new SourceGenLog(logAgent));
        await generator.SetCurrentDeviceTarget(target.Description.PackageFileName);
        try
        {
            generator.MakeAndSaveSources(Nodes(project, target), Defines(project, projectName, target, folder), folder, OverwriteFiles: true, token);
        }
        catch (AggregateException ex) when (ex.InnerExceptions.Count == 1)
        {
            throw ex.InnerExceptions[0];
        }

        return Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length : 0;
    }

    public static IReadOnlyList<ProjectNodeContainer> Nodes(ProjectSnapshot project, DeviceTarget target)
    {
        var components = project.Components;
        var linkedPrograms = components.Where(c => c.Kind == ComponentKind.Task)
            .SelectMany(task => task.ProgramLinks)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        IReadOnlyCollection<ProjectNodeContainer> Children(ComponentSnapshot parent) =>
            components.Where(c => c.ParentUId == parent.UniqueId)
                .Where(c => !(c.Kind == ComponentKind.Program && linkedPrograms.Contains(InstanceNameOf(c))))
                .Select(Node)
                .ToList();

        ProjectNodeContainer Node(ComponentSnapshot component) => component.Kind switch
        {
            ComponentKind.Program => Program(component, isLink: null, Children(component)),
            ComponentKind.Function or ComponentKind.FunctionBlock => new ProjectNodePOU
            {
                Id = component.TargetComponentId,
                InstanceName = component.Name,
                FileName = FileNameOf(component),
                Nodes = Children(component)
            },
            ComponentKind.Task => new ProjectNodeTask
            {
                Id = component.TargetComponentId,
                InstanceName = component.Name,
                Nodes = component.ProgramLinks
                    .Select(link => components.FirstOrDefault(c => c.Kind == ComponentKind.Program &&
                                                                   string.Equals(InstanceNameOf(c), link, StringComparison.OrdinalIgnoreCase)))
                    .OfType<ComponentSnapshot>()
                    .Select(program => Program(program, isLink: true, Children(program)))
                    .Concat(Children(component))
                    .ToList()
            },
            _ when target.FindComponent(component.TargetComponentId)?.IsPassive == true => new ProjectNodePassiveComponent
            {
                Id = component.TargetComponentId
            },
            _ => new ProjectNodeStandart
            {
                Id = component.TargetComponentId,
                InstanceName = component.Name,
                Nodes = Children(component)
            }
        };

        var root = components.FirstOrDefault(c => c.ParentUId == Guid.Empty);
        if (root is null)
            return [];

        return Children(root)
            .Prepend(new ProjectNodeStandart { Id = root.TargetComponentId, InstanceName = root.Name, Nodes = [] })
            .ToList();
    }

    /// <summary>
    /// The defines the generator requires (target_version, target_ID, project_ID, project_rev,
    /// dest_path) and the project's name.
    /// </summary>
    public static IReadOnlyList<EnvironmentDefine> Defines(ProjectSnapshot project, string projectName, DeviceTarget target, string folder) =>
    [
        new() { Key = "target_version", Value = string.IsNullOrEmpty(project.Target.Version) ? target.Version : project.Target.Version },
        new() { Key = "target_ID", Value = target.UniqueId },
        new() { Key = "project_ID", Value = project.ProjectUId.ToString() },
        new() { Key = "project_rev", Value = project.Revision.ToString() },
        new() { Key = "project_name", Value = projectName },
        new() { Key = "dest_path", Value = folder }
    ];

    private static ProjectNodeProgram Program(ComponentSnapshot program, bool? isLink, IReadOnlyCollection<ProjectNodeContainer> children) => new()
    {
        Id = program.TargetComponentId,
        InstanceName = InstanceNameOf(program),
        FileName = FileNameOf(program),
        IsLink = isLink,
        Nodes = children
    };

    private static string InstanceNameOf(ComponentSnapshot program) =>
        program.InstanceName.Length > 0 ? program.InstanceName : program.Name;

    private static string FileNameOf(ComponentSnapshot component) =>
        component.FileNames.IsDefaultOrEmpty ? string.Empty : component.FileNames[0];

    /// <summary>
    /// The generator's log, written to the program's log (the Output tool).
    /// </summary>
    private sealed class SourceGenLog(IAgent<LogMessage> logAgent) : ISourceGenLogger
    {
        public void Log(string message) => _ = logAgent.Send(new LogMessage("SourceGenerator: {0}", message));

        public void Log(string message, Exception exception) =>
            _ = logAgent.Send(new LogMessage("SourceGenerator: {0} {1}", message, exception.Message));

        public void Log(Message message) =>
            _ = logAgent.Send(new LogMessage("SourceGenerator: {0} {1} {2}: {3}", message.Severity, message.Code, message.InstanceName, message.Text));
    }
}
