/*
 * Raises the editor events of what changed in the tasks (IEventHandler; the plug-ins bridge makes
 * bus events of them for ProjectTree and the rest of the IDE): a task renamed
 * (ComponentNameChangedEvent), programs linked (ProgramsLinkedToTaskEvent), a program unlinked
 * (ProgramUnlinkedFromTaskEvent), a link moved (ProgramLinkOrderChangedEvent), a link found
 * invalid or valid again (ProgramLinkBecameInvalidEvent, ProgramLinkBecomeValidEvent) and errors
 * found in or gone from a task (ComponentErrorDetectedEvent, ComponentErrorFixedEvent). Each names
 * the task documents' URN as its sender. Other domain events raise nothing.
 */
using AgentModel;
using EditorModule.Messages;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Application;

public sealed class EditorEventPublisher(IEventHandler eventHandler)
{
    public async Task Publish(IEnumerable<DomainEvent> events)
    {
        foreach (var ev in events)
            if (ToEditorEvent(ev) is { } editorEvent)
                await eventHandler.Handle(editorEvent);
    }

    private static Event? ToEditorEvent(DomainEvent ev) => ev switch
    {
        TaskRenamed e => new ComponentNameChangedEvent
        {
            SenderPluginUrn = Constants.TaskPluginUrn,
            OldName = e.OldName,
            Component = new Component { ComponentUId = e.TaskUId, Name = e.NewName }
        },
        ProgramsLinked e => new ProgramsLinkedToTaskEvent
        {
            SenderPluginUrn = Constants.TaskPluginUrn,
            TaskComponentUId = e.TaskUId,
            ProgramNames = e.ProgramNames,
            ProgramExecutionOrder = e.ExecutionOrders
        },
        ProgramUnlinked e => new ProgramUnlinkedFromTaskEvent
        {
            SenderPluginUrn = Constants.TaskPluginUrn,
            TaskComponentUId = e.TaskUId,
            ProgramName = e.ProgramName,
            ProgramExecutionOrder = e.ExecutionOrder
        },
        ProgramLinkMoved e => new ProgramLinkOrderChangedEvent
        {
            SenderPluginUrn = Constants.TaskPluginUrn,
            TaskComponentUId = e.TaskUId,
            ProgramName = e.ProgramName,
            OldOrder = e.OldOrder,
            NewOrder = e.NewOrder
        },
        ProgramLinkBecameInvalid e => new ProgramLinkBecameInvalidEvent
        {
            SenderPluginUrn = Constants.TaskPluginUrn,
            TaskComponentUId = e.TaskUId,
            ProgramLinkOrder = e.ExecutionOrder,
            ProgramName = e.ProgramName,
            ErrorTitle = Texts.InvalidProgramLinkTitle,
            ErrorMessage = string.Format(Texts.InvalidProgramLinkMessage, e.TaskName, e.ProgramName),
            Image = Constants.InvalidProgramLinkImage
        },
        ProgramLinkBecameValid e => new ProgramLinkBecomeValidEvent
        {
            SenderPluginUrn = Constants.TaskPluginUrn,
            TaskComponentUId = e.TaskUId,
            ProgramLinkOrder = e.ExecutionOrder,
            ProgramName = e.ProgramName,
            Image = Constants.ValidProgramLinkImage
        },
        TaskErrorDetected e => new ComponentErrorDetectedEvent { SenderPluginUrn = Constants.TaskPluginUrn, ComponentUId = e.TaskUId },
        TaskErrorFixed e => new ComponentErrorFixedEvent { SenderPluginUrn = Constants.TaskPluginUrn, ComponentUId = e.TaskUId },
        _ => null
    };
}
