/*
 * The plug-in's receiver of the editor messages the IDE forwards (IMessageConsumer). It handles
 * ResetCommand, which comes before another project is created or opened: every component is
 * forgotten. Other messages are not for this plug-in and are ignored.
 */
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;
using StandardComponentEditor.Application;

namespace StandardComponentEditor.Infrastructure.Adapters;

public sealed class MessageAdapter(IResetAllService resetAll) : IMessageConsumer
{
    public Task Handle(object message) => message switch
    {
        ResetCommand => resetAll.Handle(new ResetAll()),
        _ => Task.CompletedTask
    };
}
