/*
 * Turns device lifecycle changes into message objects and sends them over the injected
 * IMessageBus. Device-scoped events carry the device Guid as CorrelationId, so subscribers can tie
 * each event to one device. The add-device request instead carries a device name and a URN fixed
 * at construction. Every broadcast goes through SendMessageAsync and awaits the send, so bus
 * exceptions reach the caller.
 */
using System.Threading.Tasks;
using ConfigurationEditor.Messages;
using ConfigurationEditor.Messages.Events;
using MessageBus;
using UniformResourceName;

namespace ConfigurationEditor.Application.Services;

internal class EventBroadcastService : IEventBroadcastService
{
    private readonly IMessageBus _messageBus;
    private readonly Urn _deviceEditorUrn;

    public EventBroadcastService(IMessageBus messageBus)
    {
        _messageBus = messageBus;
        // Built once from Constants.NamespaceIdentifier and the online-adding resource name, so
        // later changes to the identifier do not affect this instance.
        _deviceEditorUrn = new Urn(Constants.NamespaceIdentifier, Constants.OnlineDeviceAddingResourceName);
    }

    public async Task BroadcastDeviceOnlineAsync(Guid deviceId)
    {
        var message = new DeviceIsOnlineEvent
        {
            CorrelationId = deviceId
        };

        await SendMessageAsync(message);
    }

    public async Task BroadcastDeviceOfflineAsync(Guid deviceId)
    {
        var message = new DeviceIsOfflineEvent
        {
            CorrelationId = deviceId
        };

        await SendMessageAsync(message);
    }

    public async Task BroadcastDeviceIsRebootingAsync(Guid deviceId)
    {
    }
    
    public async Task BroadcastDeviceConnectionStartedAsync(Guid deviceId)
    {
        var message = new DeviceConnectionStartedEvent
        {
            CorrelationId = deviceId
        };

        await SendMessageAsync(message);
    }

    public async Task BroadcastDeviceConnectionErrorAsync(Guid deviceId, string? errorMessage)
    {
        var message = new DeviceConnectionErrorOccurredEvent
        {
            CorrelationId = deviceId,
            ErrorMessage = errorMessage ?? string.Empty
        };

        await SendMessageAsync(message);
    }

    public async Task BroadcastAddDeviceRequestCreatedAsync(string deviceFactoryName)
    {
        var message = new AddDeviceRequestCreatedEvent
        {
            DeviceName = deviceFactoryName,
            DeviceEditorUrn = _deviceEditorUrn
        };

        await SendMessageAsync(message);
    }

    public async Task BroadcastPreparedValuesStateChangedAsync(Guid deviceId, PreparedValuesState state)
    {
        var @event = new PreparedValuesStateChanged
        {
            CorrelationId = deviceId,
            State = state
        };
        await SendMessageAsync(@event);
    }

    /// <summary>
    /// Exceptions thrown by Send are rethrown unchanged to the awaiting broadcast method.
    /// </summary>
    private async Task SendMessageAsync(Message message)
    {
        try
        {
            await _messageBus.Send(message);

            var valueString = message switch
            {
                PreparedValuesStateChanged value => $" with value: [{value.State}]",
                _ => string.Empty
            };
        }
        catch (Exception ex)
        {
            throw;
        }
    }
}
