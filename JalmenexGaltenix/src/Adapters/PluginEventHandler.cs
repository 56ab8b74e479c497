/*
 * Where the plug-ins hand the editor events they raise (IEventHandler): each becomes the bus
 * message the plug-ins bridge translates it to, stamped with the current project's id, and is sent
 * on the bus. The bridge tells the id through ProjectIdChanged; events and id changes are taken in
 * the order they come, so an event carries the id that was current when it was raised. An event
 * with no bus form is written to the log.
 */
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using MessageBus;
using PluginsBridge.Application.Messages;
using PluginsBridge.Infrastructure;

namespace JalmenexGaltenix.Infrastructure.Adapters;

public sealed class PluginEventHandler : BaseAgent<IPluginEventHandlerMessage>, IEventHandler
{
    private readonly IAgent<LogMessage> _logger;
    private readonly IMessageBus _messageBus;
    private Guid _projectId;

    public PluginEventHandler(IAgent<Exception> errorHandler, IAgent<LogMessage> logger, IMessageBus messageBus) : base(errorHandler, logger)
    {
        _logger = logger;
        _messageBus = messageBus;

        RegisterHandler<ProjectIdChanged>(c => _projectId = c.ProjectId);
        RegisterHandler<EditorEventRaised>(Handle);
    }

    public Task Handle(EditorModule.MessageSystem.Event @event) => Send(new EditorEventRaised(@event));

    private async Task Handle(EditorEventRaised c)
    {
        MessageBus.Message message;
        try
        {
            message = PluginEvents.ToBusMessage(c.Event, _projectId);
        }
        catch (NotSupportedException)
        {
            await _logger.Send(new LogMessage("The editor event {0} has no bus message.", c.Event.GetType().FullName ?? c.Event.GetType().Name));
            return;
        }

        await _messageBus.Send(message);
    }

    private sealed record EditorEventRaised(EditorModule.MessageSystem.Event Event) : IPluginEventHandlerMessage;
}
