/*
 * The bridge's side of the bus. Commands for the plug-ins become editor commands, forwarded to the
 * plug-in their URN names or handed to every plug-in; each command with a reply channel gets its
 * result when the plug-ins have handled it (a failure when a plug-in failed or none is addressed,
 * logged), and the data the plug-ins added to the editor command goes into the result. The device,
 * project and variable events the plug-ins must hear become editor events for every plug-in
 * (Translator.To). The start of a project's creation and the reset tell the plug-in event handler
 * the id its bus events carry.
 */
using AgentModel.Contract;
using JalmenexGaltenix.Messages.Events;
using MessageBus;
using PluginsBridge.Application.Messages;
using PluginsBridge.Application.Messages.PluginsAdapter;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using EditorCommands = EditorModule.Messages.Commands;
using EditorOnlineCommands = EditorModule.Messages.Commands.OnlineMode;

namespace PluginsBridge.Infrastructure.Adapters;

/// <summary>
/// Every handler is registered in the constructor, so all of them exist before CompositionRoot
/// passes on its first Handle or CanHandle call.
/// </summary>
internal sealed class MessageAdapter : MessageEndPoint
{
    /// <summary>
    /// One adapter serves every handler; Forward reaches the plug-in a URN names and Broadcast
    /// reaches every loaded plug-in.
    /// </summary>
    private readonly PluginsAdapter _pluginsAdapter;
    /// <summary>
    /// Receives ProjectIdChanged, which gives the id that the bus events built from plug-in events
    /// carry.
    /// </summary>
    private readonly IAgent<IPluginEventHandlerMessage> _pluginEventHandler;
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// Used only by Reply, to log work that threw before the failure result is sent.
    /// </summary>
    private readonly IAgent<LogMessage> _logAgent;

    public MessageAdapter(PluginsAdapter pluginsAdapter, IAgent<IPluginEventHandlerMessage> pluginEventHandler,
        IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    {
        _pluginsAdapter = pluginsAdapter;
        _pluginEventHandler = pluginEventHandler;
        _errorHandler = errorHandler;
        _logAgent = logAgent;

        // The id is cleared to Guid.Empty before the plug-ins reset. The result's argument is
        // false after a completed reset and true when Reply caught a failure.
        RegisterCommandHandler<ResetPluginsCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            await _pluginEventHandler.Send(new ProjectIdChanged(Guid.Empty));
            await _pluginsAdapter.Broadcast(new EditorCommands.ResetCommand());
            return new ResetPluginsResult(false);
        }, () => new ResetPluginsResult(true)));

        // This handler is not wrapped in Reply, so a missing plug-in or a failing consumer is
        // neither logged here nor answered; the failure stays in the task that is returned.
        RegisterCommandHandler<ConnectToDeviceCommand>(c => _pluginsAdapter.Forward(Translator.To(c)));

        // Success is returned only after every consumer of the addressed plug-in has handled the
        // editor command.
        RegisterCommandHandler<ImportTagsCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            await _pluginsAdapter.Forward(new ForwardMessage(c.PluginUrn, new EditorCommands.ImportTagsCommand
            {
                SlaveDeviceComponentUId = c.SlaveDeviceComponentUId,
                ConfiguratorDeviceComponentUId = c.ConfiguratorDeviceComponentUId,
                ConfiguratorDeviceFileNames = c.ConfiguratorDeviceFileNames,
                TagMap = c.TagMap
            }));
            return ImportTagsResult.AsSuccessfully();
        }, ImportTagsResult.AsFailure));

        // The plug-ins fill VariableChannels and Breakpoints on the editor command while handling
        // it. Both are read only after the broadcast has been awaited.
        RegisterCommandHandler<EnableOnlineModeCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            var command = new EditorOnlineCommands.EnableOnlineModeCommand
            {
                PossibleBreakpoints = [.. c.PossibleBreakpoints.Select(Application.Translator.To)],
                SessionId = c.SessionId
            };
            await _pluginsAdapter.Broadcast(command);
            var variableChannels = command.VariableChannels;
            // Component ids are deduplicated: two channels for component A and one for B give [A,
            // B], while the channel list keeps all three.
            return EnableOnlineModeResult.AsSuccessfully(
                [.. variableChannels.Select(v => new OnlineVariableChannel { ComponentUId = v.ComponentUId, Channel = v.Channel })],
                [.. variableChannels.Select(v => v.ComponentUId).Distinct()],
                [.. command.Breakpoints.Select(Application.Translator.From)]);
        }, EnableOnlineModeResult.AsFailure));

        RegisterCommandHandler<DisableOnlineModeCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            await _pluginsAdapter.Broadcast(new EditorOnlineCommands.DisableOnlineModeCommand());
            return DisableOnlineModeResult.AsSuccessfully();
        }, DisableOnlineModeResult.AsFailure));

        // The breakpoints come from the editor command after every plug-in has handled it, so the
        // result gathers the breakpoints of every plug-in.
        RegisterCommandHandler<RequestBreakpointsCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            var command = new EditorOnlineCommands.RequestBreakpointsCommand();
            await _pluginsAdapter.Broadcast(command);
            return RequestBreakpointsResult.AsSuccessfully([.. command.Breakpoints.Select(Application.Translator.From)]);
        }, RequestBreakpointsResult.AsFailure));

        RegisterCommandHandler<RemoveAllBreakpointsCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            await _pluginsAdapter.Broadcast(new EditorOnlineCommands.RemoveAllBreakpointsCommand());
            return RemoveAllBreakpointsResult.AsSuccessfully();
        }, RemoveAllBreakpointsResult.AsFailure));

        // This handler and the three below address one plug-in through c.PluginUrn. If no plug-in
        // has a document factory with that URN, Forward fails, and Reply logs the failure and
        // answers with AsFailure.
        RegisterCommandHandler<ShowDebuggerLocationCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            await _pluginsAdapter.Forward(new ForwardMessage(c.PluginUrn, new EditorOnlineCommands.ShowDebuggerLocationCommand()));
            return ShowDebuggerLocationResult.AsSuccessfully();
        }, ShowDebuggerLocationResult.AsFailure));

        RegisterCommandHandler<UpdateDebuggerLocationCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            await _pluginsAdapter.Forward(new ForwardMessage(c.PluginUrn, new EditorOnlineCommands.UpdateDebuggerLocationCommand
            {
                ComponentUId = c.ComponentUId,
                Range = Application.Translator.To(c.Range)
            }));
            return UpdateDebuggerLocationResult.AsSuccessfully();
        }, UpdateDebuggerLocationResult.AsFailure));

        RegisterCommandHandler<RemoveDebuggerMarkerCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            await _pluginsAdapter.Forward(new ForwardMessage(c.PluginUrn, new EditorOnlineCommands.RemoveDebuggerMarkerCommand
            {
                ComponentUId = c.ComponentUId
            }));
            return RemoveDebuggerMarkerResult.AsSuccessfully();
        }, RemoveDebuggerMarkerResult.AsFailure));

        RegisterCommandHandler<RemoveOnlineVariablesCommand>(c => Reply(c.Header.ResultChannel, async () =>
        {
            await _pluginsAdapter.Forward(new ForwardMessage(c.PluginUrn, new EditorOnlineCommands.RemoveOnlineVariablesCommand
            {
                ComponentUId = c.ComponentUId,
                VariableIds = c.VariableIds
            }));
            return RemoveOnlineVariablesResult.AsSuccessfully();
        }, RemoveOnlineVariablesResult.AsFailure));

        // The id is set when creation starts, not when it ends, so events that plug-ins raise
        // during creation already carry the new project's id.
        RegisterEventHandler<ProjectCreationStartedEvent>(e => _pluginEventHandler.Send(new ProjectIdChanged(e.ProjectUId)));

        // Each of these events goes through the same translation and reaches every plug-in. An
        // event type that is not registered here never reaches the plug-ins.
        RegisterEventHandler<ProjectTree.Messages.Events.ProjectCreatedEvent>(ToPlugins);
        RegisterEventHandler<DeviceCommunication.Messages.Events.StartPollingFailedEvent>(ToPlugins);
        RegisterEventHandler<DeviceCommunication.Messages.Events.DeviceDisconnectedEvent>(ToPlugins);
        RegisterEventHandler<DeviceCommunication.Messages.Events.DeviceConnectionLostEvent>(ToPlugins);
        RegisterEventHandler<DeviceCommunication.Messages.Events.DeviceConnectedEvent>(ToPlugins);
        RegisterEventHandler<OnlineMode.Messages.Events.VariableWrittenEvent>(ToPlugins);
        RegisterEventHandler<OnlineMode.Messages.Events.VariableReadyToWriteToDeviceEvent>(ToPlugins);
        RegisterEventHandler<OnlineMode.Messages.Events.VariableValueParsingFailedEvent>(ToPlugins);
    }

    /// <summary>
    /// Errors not handled by the handlers above go to the host's error agent, not to the log agent.
    /// </summary>
    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);

    /// <summary>
    /// The handler's task ends only after every consumer of every plug-in has handled the
    /// translated event.
    /// </summary>
    private Task ToPlugins(Event @event) => _pluginsAdapter.Broadcast(Translator.To(@event));

    /// <summary>
    /// Runs the work and sends its result to the channel; a failed work is logged and answered
    /// with the failure result.
    /// </summary>
    private async Task Reply<TResult>(IMessageChannel<TResult> channel, Func<Task<TResult>> work, Func<TResult> failure)
    {
        // Both branches assign result, so the sender's channel gets a reply whether the work
        // succeeded or threw.
        TResult result;
        try
        {
            result = await work();
        }
        catch (Exception exception)
        {
            await _logAgent.Send(new LogError(exception));
            // The failure result is built only after the log message has been sent. A plain
            // factory method such as AsFailure serves directly as this delegate.
            result = failure();
        }

        // Sent outside the try block, so an exception thrown while sending is not turned into a
        // failure result.
        await channel.Send(result);
    }
}
