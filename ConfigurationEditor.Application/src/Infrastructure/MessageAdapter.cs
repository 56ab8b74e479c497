/*
 * The configuration editor's side of the bus (endpoint "ConfigurationEditor", through the
 * extensions bridge). Commands: AddNewDeviceCommand makes the device component that an add request
 * staged (DeviceController.AddNewDevice) and answers AddNewDeviceResult (IsFailure on an error);
 * OpenDeviceFromFileCommand loads a device component from its files and connects it;
 * GetTagMapQuery answers the device's tag map (the device is loaded first when needed);
 * ResetCommand forgets every device. Events: a removed project component that is a device is
 * removed here too (its device service stops); a renamed one takes its new name here too (its file
 * names and tab title), and ProjectTree is asked to rename its file after it; the device events
 * this editor publishes are written to the log, so the output shows the devices' online state.
 * Handler errors go to the error agent.
 */
using AgentModel.Contract;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Messages;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.Events;
using ConfigurationEditor.Messages.Query;
using ConfigurationEditor.Messages.Responses;
using MessageBus;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using ChangeFileNameByComponentNameCommand = ProjectTree.Messages.Commands.ChangeFileNameByComponentNameCommand;
using ChangeFileNameByComponentNameResult = ProjectTree.Messages.CommandResults.ChangeFileNameByComponentNameResult;

namespace ConfigurationEditor.Application.Infrastructure;

internal sealed class MessageAdapter : MessageEndPoint
{
    private readonly DeviceController _controller;
    private readonly DeviceComponentLoader _loader;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress = new ReturnAddress(nameof(ConfigurationEditor));

    public MessageAdapter(DeviceController controller, DeviceComponentLoader loader, IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent, IMessageBus messageBus)
    {
        _controller = controller;
        _loader = loader;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;

        RegisterCommandHandler<AddNewDeviceCommand>(Handle);
        RegisterCommandHandler<OpenDeviceFromFileCommand>(Handle);
        RegisterCommandHandler<GetTagMapQuery>(Handle);
        RegisterCommandHandler<ResetCommand>(Handle);

        RegisterEventHandler<ComponentRemovedEvent>(Handle);
        RegisterEventHandler<ComponentNameChangedEvent>(Handle);
        RegisterEventHandler<DeviceIsOnlineEvent>(e => Log("Configurator device {0} is online.", e.CorrelationId));
        RegisterEventHandler<DeviceIsOfflineEvent>(e => Log("Configurator device {0} is offline.", e.CorrelationId));
        RegisterEventHandler<DeviceConnectionStartedEvent>(e => Log("Connecting to configurator device {0}.", e.CorrelationId));
        RegisterEventHandler<DeviceConnectionErrorOccurredEvent>(e => Log("Configurator device {0}: connection error {1}", e.CorrelationId, e.ErrorMessage));
        RegisterEventHandler<PreparedValuesStateChanged>(e => Log("Configurator device {0}: {1}.", e.CorrelationId, e.State));
    }

    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);

    private async Task Handle(AddNewDeviceCommand command)
    {
        AddNewDeviceResult result;
        try
        {
            result = _controller.AddNewDevice(command);
        }
        catch (Exception exception)
        {
            await _errorHandler.Send(exception);
            result = new AddNewDeviceResult { CorrelationId = command.CorrelationId, IsFailure = true };
        }

        await command.Header.ResultChannel.Send(result);
    }

    private async Task Handle(OpenDeviceFromFileCommand command)
    {
        if (_controller.Find(command.CorrelationId) is DeviceAggregate)
            return;

        if (await _loader.Ensure(command.CorrelationId, command.FileNames) is null)
            await Log("Configurator device {0}: no component file {1}.", command.CorrelationId, string.Join(", ", command.FileNames));
    }

    private async Task Handle(GetTagMapQuery query)
    {
        TagMapResponse response;
        try
        {
            response = await _loader.Ensure(query.ComponentUId, query.FileNames) is null
                ? new TagMapResponse { ComponentUId = query.ComponentUId, IsFailure = true }
                : new TagMapResponse { ComponentUId = query.ComponentUId, TagMap = _controller.GetTagMapQuery(query.ComponentUId) };
        }
        catch (Exception exception)
        {
            await _errorHandler.Send(exception);
            response = new TagMapResponse { ComponentUId = query.ComponentUId, IsFailure = true };
        }

        await query.Header.ResultChannel.Send(response);
    }

    private async Task Handle(ResetCommand command)
    {
        var isFailure = false;
        try
        {
            _controller.Reset();
        }
        catch (Exception exception)
        {
            await _errorHandler.Send(exception);
            isFailure = true;
        }

        await command.Header.ResultChannel.Send(new ResetResult(isFailure));
    }

    private Task Handle(ComponentRemovedEvent e)
    {
        if (_controller.Find(e.RemovedComponentUId) is DeviceAggregate)
            _controller.Remove(e.RemovedComponentUId);
        return Task.CompletedTask;
    }

    private async Task Handle(ComponentNameChangedEvent e)
    {
        if (e.ChangedComponent is not ConfiguratorDeviceComponent device)
            return;

        if (_controller.Find(device.UniqueId) is DeviceAggregate)
            _controller.Rename(device.UniqueId, device.Name, out _);
        // The component file is named after the device (<name>.json), as when it was made.
        if (device.FileNames.Any(fileName => Path.GetFileNameWithoutExtension(fileName) != device.Name))
            await _messageBus.Send(new ChangeFileNameByComponentNameCommand(
                _returnAddress.CreateSingleMessageChannel<ChangeFileNameByComponentNameResult>(_ => Task.CompletedTask),
                device.UniqueId, device.PluginUrn));
    }

    private Task Log(string template, params object[] args) => _logAgent.Send(new LogMessage(template, args));
}
