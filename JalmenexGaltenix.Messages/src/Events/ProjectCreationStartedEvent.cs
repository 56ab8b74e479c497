/*
 * Published by the main application when it starts creating a project: the device targets, the
 * project file name and the id the new project gets.
 */
using System.Collections.Immutable;
using MessageBus;

namespace JalmenexGaltenix.Messages.Events;

public sealed class ProjectCreationStartedEvent(
    ImmutableArray<DeviceTarget> targets,
    string projectFileName,
    Guid projectUId) : Event
{
    public ImmutableArray<DeviceTarget> Targets { get; } = targets;

    public string ProjectFileName { get; } = projectFileName;

    public Guid ProjectUId { get; } = projectUId;
}
