/*
 * The can-add and can-link checks against the open project and its device target (see
 * ICheckComponentAddingPossibilityService). A connector's capacity counts the parent's children
 * that the connector takes.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Properties;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// Loads the open project, and for adding also the device target, from the repositories on every
/// call. Check finds the parent in the project and both target components in the target. It then
/// keeps the parent's connectors that take the new component and counts the parent's present
/// children each of them accepts; on success it returns an AddingPlace for the add job. Each
/// refusal is a failed Result holding an InvalidOperationException with a formatted resource
/// message.
/// </summary>
internal sealed class CheckComponentAddingPossibilityService(
    IRepositoryAgent<Project> projectRepository,
    IRepositoryAgent<DeviceTarget> targetRepository) : ICheckComponentAddingPossibilityService
{
    /// <summary>
    /// Refusals come in this order: no project, no target, unknown parent uid, parent's target
    /// component not in the target, unknown targetComponentId, no connector taking it, every taking
    /// connector full.
    /// </summary>
    public async Task<Result<AddingPlace>> Check(Guid parentComponentUId, string targetComponentId)
    {
        if (await projectRepository.Load() is not { IsSome: true } openProject)
            return Fail(Resources.NoProjectOpened);
        if (await targetRepository.Load() is not { IsSome: true } loadedTarget)
            return Fail(Resources.TargetNotLoaded);

        var project = openProject.Unwrap();
        var target = loadedTarget.Unwrap();
        var parent = project.Project.Components.Find(c => c.UniqueId == parentComponentUId);
        if (parent is null)
            return Fail(Resources.ComponentNotFound, parentComponentUId);
        var parentComponent = target.FindComponent(parent.TargetComponentId);
        if (parentComponent is null)
            return Fail(Resources.TargetComponentNotFound, parent.TargetComponentId);
        var component = target.FindComponent(targetComponentId);
        if (component is null)
            return Fail(Resources.TargetComponentNotFound, targetComponentId);

        var connectors = target.ConnectorsTaking(parentComponent, component).ToList();
        var displayName = component.DisplayName ?? component.Name;
        if (connectors.Count == 0)
            return Fail(Resources.ComponentCannotBeAddedHere, displayName, parent.Name);

        // Children whose target component id the target does not know are dropped by OfType, so
        // they fill no connector.
        var children = project.Project.Components
            .Where(c => c.ParentUId == parent.UniqueId)
            .Select(c => target.FindComponent(c.TargetComponentId))
            .OfType<TargetParser.TargetComponentDescription>()
            .ToList();
        // A connector without a capacity is never full. Example: a connector of capacity 2 with
        // two accepted children is full, but a second taking connector with no capacity keeps the
        // check passing.
        var full = connectors.Where(connector => connector.Capacity is { } capacity && children.Count(connector.IsAccepting) >= capacity).ToList();
        // connectors is not empty here, so full is not empty either and Max is defined; the
        // message names the largest capacity.
        if (full.Count == connectors.Count)
            return Fail(Resources.ComponentLimitReached, displayName, parent.Name, full.Max(connector => connector.Capacity!.Value));

        return new AddingPlace(project, target, parent, component, target.KindOf(component));
    }

    public async Task<Result<Unit>> CheckProgramLinking(Guid taskComponentUId, int programCount)
    {
        if (await projectRepository.Load() is not { IsSome: true } openProject)
            return Fail(Resources.NoProjectOpened);

        var task = openProject.Unwrap().Project.Components.Find(c => c.UniqueId == taskComponentUId);
        if (task is null)
            return Fail(Resources.ComponentNotFound, taskComponentUId);
        if (task.Kind != ComponentKind.Task)
            return Fail(Resources.NotATask, task.Name);

        // With no target loaded, or a task whose target component the target lacks, maxLinks is
        // null and any count passes.
        var maxLinks = (await targetRepository.Load()).Match(target => target.FindComponent(task.TargetComponentId)?.MaxLinks, () => null);
        // Example: 3 existing links and a max of 4: adding 1 gives 4 and passes, adding 2 gives 5
        // and fails.
        return maxLinks is { } max && task.ProgramLinks.Length + programCount > max
            ? Fail(Resources.ProgramLinkLimitReached, task.Name, max)
            : Prelude.Ok();
    }

    private static Exception Fail(string format, params object[] args) => new InvalidOperationException(string.Format(format, args));
}
