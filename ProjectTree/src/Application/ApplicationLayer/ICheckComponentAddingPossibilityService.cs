/*
 * The can-add and can-link checks. Check answers where a component of a target component may go
 * under a parent (the project, the target, the parent and the child's target component and kind),
 * or the reason it may not: no project, no target, unknown parent or target component, no
 * connector of the parent takes it, or every connector that takes it is full. CheckProgramLinking
 * answers whether a task can run programCount more programs (the target's MaxLinks of the task).
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using TargetParser;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer;

public interface ICheckComponentAddingPossibilityService
{
    Task<Result<AddingPlace>> Check(Guid parentComponentUId, string targetComponentId);

    Task<Result<Unit>> CheckProgramLinking(Guid taskComponentUId, int programCount);
}

public sealed record AddingPlace(
    OpenProject Project,
    DeviceTarget Target,
    ComponentSnapshot Parent,
    TargetComponentDescription TargetComponent,
    ComponentKind Kind);
