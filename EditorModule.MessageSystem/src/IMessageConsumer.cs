/*
 * A plug-in's receiver of the messages the IDE forwards to it (editor commands and editor events).
 */
namespace EditorModule.MessageSystem;

public interface IMessageConsumer
{
    Task Handle(object message);
}
