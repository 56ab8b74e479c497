/*
 * The plug-in's receiver of the editor messages the IDE forwards (IMessageConsumer). It handles
 * ResetCommand, which comes before another project is created or opened: every component is
 * forgotten; and ImportTagsCommand: the configurator device's tags become variables of the slave
 * device. Other messages are not for this plug-in and are ignored.
 */
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;
using StandardComponentEditor.Application;

namespace StandardComponentEditor.Infrastructure.Adapters;

public sealed class MessageAdapter(IResetAllService resetAll, ImportTagsService importTags) : IMessageConsumer
{
    public Task Handle(object message) => message switch
    {
        ResetCommand => resetAll.Handle(new ResetAll()),
        ImportTagsCommand c => importTags.Handle(c),
        _ => Task.CompletedTask
    };
}
