/*
 * Turns the domain events of a project change into the ProjectTree events of the bus, project
 * components into their bus form (ProjectComponent: programs, functions, function blocks and
 * tasks; other kinds have none, but a changed configurator device is told to the configuration
 * editor) and the open project into the answer to LoadProjectTreeQuery. File names become full
 * paths.
 */
using System.Collections.Immutable;
using AgentModel;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.Responses;
using FunctionalProgramming;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// Stateless mapping. Every conversion takes the OpenProject so that relative file names can be
/// made full paths through FullPath.
/// </summary>
internal static class BusEvents
{
    /// <summary>
    /// Keeps the order of the domain events. Each event yields at most one bus message, and an
    /// unmatched kind yields none.
    /// </summary>
    public static IEnumerable<Message> From(IEnumerable<DomainEvent> events, OpenProject project) =>
        events.SelectMany(ev => From(ev, project));

    public static IEnumerable<Message> From(DomainEvent ev, OpenProject project)
    {
        switch (ev)
        {
            case PouAdded e:
                yield return new PouComponentAddedEvent(ToBusComponent(e.Component, project)!);
                break;
            case ComponentRemoved e:
                yield return new ComponentRemovedEvent(e.Component.UniqueId);
                break;
            // Order matters. This case takes every component with a bus form. A configurator
            // device has none, so it falls through to the next case, and any other kind without
            // one produces no message.
            case ComponentChanged e when ToBusComponent(e.Component, project) is { } component:
                yield return new ComponentNameChangedEvent(component);
                break;
            // The configurator device's bus form is built only here, because ToBusComponent
            // returns null for it.
            case ComponentChanged { Component.Kind: ComponentKind.ConfiguratorDevice } e:
                yield return new ComponentNameChangedEvent(new ConfiguratorDeviceComponent
                {
                    UniqueId = e.Component.UniqueId, PluginUrn = e.Component.PluginUrn, Name = e.Component.Name,
                    FileNames = [.. e.Component.FileNames.Select(project.FullPath)]
                });
                break;
            case InstanceNameChanged e:
                yield return new ComponentInstanceNameChangedEvent(e.ComponentUId, e.NewInstanceName);
                break;
            case ProgramLinked e:
                yield return new ProgramLinkedToTaskEvent(e.TaskComponentUId, e.LinkName, e.TaskName);
                break;
            case ProgramUnlinked e:
                yield return new ProgramUnlinkedFromTaskEvent(e.TaskComponentUId, e.LinkName);
                break;
        }
    }

    /// <summary>
    /// What the bus hears when a project is created or opened: ComponentOpenedEvent for each
    /// component that has a bus form, then ProgramLinkedToTaskEvent for each program link of each
    /// task, in order.
    /// </summary>
    public static IEnumerable<Message> Opened(OpenProject project) =>
        project.Project.Components
            .Select(component => ToBusComponent(component, project))
            .OfType<ProjectComponent>()
            .Select(component => (Message)new ComponentOpenedEvent(component))
            .Concat(project.Project.Components
                .Where(component => component.Kind == ComponentKind.Task)
                .SelectMany(task => task.ProgramLinks.Select(link => new ProgramLinkedToTaskEvent(task.UniqueId, link, task.Name))));

    /// <summary>
    /// Maps program, function, function block and task; every other kind gives null. Full paths are
    /// computed for every kind, but a task's form drops them and keeps its name.
    /// </summary>
    public static ProjectComponent? ToBusComponent(ComponentSnapshot component, OpenProject project)
    {
        var fileNames = component.FileNames.Select(project.FullPath).ToImmutableArray();
        return component.Kind switch
        {
            ComponentKind.Program => new ProgramComponent
            {
                UniqueId = component.UniqueId, PluginUrn = component.PluginUrn, FileNames = fileNames, InstanceName = component.InstanceName
            },
            ComponentKind.Function => new FunctionComponent { UniqueId = component.UniqueId, PluginUrn = component.PluginUrn, FileNames = fileNames },
            ComponentKind.FunctionBlock => new FunctionBlockComponent { UniqueId = component.UniqueId, PluginUrn = component.PluginUrn, FileNames = fileNames },
            ComponentKind.Task => new TaskComponent { UniqueId = component.UniqueId, PluginUrn = component.PluginUrn, Name = component.Name },
            _ => null
        };
    }

    /// <summary>
    /// With no open project only IsEmpty is set and every other member keeps its default. Otherwise
    /// the nodes follow the order of the project's components, and Kind is the enum member's name,
    /// e.g. "FunctionBlock".
    /// </summary>
    public static ProjectTreeResponse Tree(Option<OpenProject> openProject) =>
        openProject.Match(project => new ProjectTreeResponse
        {
            ProjectUId = project.Project.ProjectUId,
            ProjectFileName = project.FileName,
            TargetUId = project.Project.Target.UId,
            Nodes = [.. project.Project.Components.Select(component => new ProjectTreeNode
            {
                UniqueId = component.UniqueId,
                ParentUId = component.ParentUId,
                Name = component.Name,
                Kind = component.Kind.ToString(),
                TargetComponentId = component.TargetComponentId,
                PluginUrn = component.PluginUrn,
                FileNames = [.. component.FileNames.Select(project.FullPath)],
                ProgramLinks = component.ProgramLinks
            })]
        }, () => new ProjectTreeResponse { IsEmpty = true });
}
