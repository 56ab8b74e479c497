/*
 * Publishes the library manager's events (022) on the bus. The events carry nothing, so the
 * message of each call is written to the log (the output window) before its event is sent.
 */
using AgentModel.Contract;
using LibraryManager.Messages.Events;
using MessageBus;

namespace LibraryManager.Application.Services;

internal sealed class EventBroadcastService(IMessageBus messageBus, IAgent<LogMessage> logAgent) : IEventBroadcastService
{
    public Task BroadcastAttachedLibrariesLoadingFailedAsync(string message) =>
        Broadcast(new AttachedLibrariesLoadingFailedEvent(), message);

    public Task BroadcastLibraryAttachmentCompletedAsync(string message) =>
        Broadcast(new LibraryAttachmentCompletedEvent(), message);

    public Task BroadcastLibraryAttachmentFailedAsync(string message) =>
        Broadcast(new LibraryAttachmentFailedEvent(), message);

    public Task BroadcastLibraryDetachmentCompletedAsync(string message) =>
        Broadcast(new LibraryDetachmentCompletedEvent(), message);

    public Task BroadcastLibraryDetachmentFailedAsync(string message) =>
        Broadcast(new LibraryDetachmentFailedEvent(), message);

    private async Task Broadcast(Event @event, string message)
    {
        await logAgent.Send(new LogMessage("Library manager: {0}", message));
        await messageBus.Send(@event);
    }
}
