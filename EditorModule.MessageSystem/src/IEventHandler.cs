/*
 * Where a plug-in hands the editor events it raises; the IDE side passes them on to the message bus.
 */
namespace EditorModule.MessageSystem;

public interface IEventHandler
{
    Task Handle(Event @event);
}
