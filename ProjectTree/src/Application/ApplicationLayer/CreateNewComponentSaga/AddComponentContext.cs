/*
 * What an add-component job of one kind gets: the command, where the component goes (project,
 * target, parent, target component, kind) and the callback that tells the dispatching job the
 * outcome (true: failed).
 */
using ProjectTree.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public sealed record AddComponentContext(AddNewComponentCommand Command, AddingPlace Place, Func<bool, Task> OnCompleted);
