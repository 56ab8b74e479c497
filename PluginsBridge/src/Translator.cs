/*
 * Translates messages in both directions between the editor module's types and the message bus's
 * types. From turns editor events into bus messages and stamps most of them with a project id
 * supplied by the caller, not read from the event. To(Command) turns a connect command into a
 * ForwardMessage addressed to one plugin by URN. To(Event) turns device, project and variable bus
 * events into editor events that all leave the sender URN at its default. The methods are static
 * and share no state, and any type without a mapping, null included, throws NotSupportedException,
 * so callers must pass only the types listed here.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using EditorModule.Messages.Events;
using MessageBus;
using PluginsBridge.Application;
using PluginsBridge.Application.Messages.PluginsAdapter;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.Events.OnlineMode;
using UniformResourceName;
using BreakpointsAddedEvent = PluginsBridge.Messages.Events.OnlineMode.BreakpointsAddedEvent;
using BreakpointsRemovedEvent = PluginsBridge.Messages.Events.OnlineMode.BreakpointsRemovedEvent;
using NameMismatchWithFileNameDetectedEvent = PluginsBridge.Messages.Events.NameMismatchWithFileNameDetectedEvent;
using NameMismatchWithFileNameFixedEvent = PluginsBridge.Messages.Events.NameMismatchWithFileNameFixedEvent;
using ProgramLinkBecameInvalidEvent = PluginsBridge.Messages.Events.ProgramLinkBecameInvalidEvent;
using ProgramLinkBecomeValidEvent = PluginsBridge.Messages.Events.ProgramLinkBecomeValidEvent;
using ProgramMonitoringStartedEvent = PluginsBridge.Messages.Events.OnlineMode.ProgramMonitoringStartedEvent;
using ProgramMonitoringStoppedEvent = PluginsBridge.Messages.Events.OnlineMode.ProgramMonitoringStoppedEvent;
using ProgramsLinkedToTaskEvent = PluginsBridge.Messages.Events.ProgramsLinkedToTaskEvent;
using ProjectCreatedEvent = ProjectTree.Messages.Events.ProjectCreatedEvent;
using StartPollingFailedEvent = DeviceCommunication.Messages.Events.StartPollingFailedEvent;
using VariableForcingResetEvent = PluginsBridge.Messages.Events.OnlineMode.VariableForcingResetEvent;
using VariableReadyToWriteToDeviceEvent = OnlineMode.Messages.Events.VariableReadyToWriteToDeviceEvent;
using VariableValueChangedEvent = PluginsBridge.Messages.Events.OnlineMode.VariableValueChangedEvent;
using VariableValueParsingFailedEvent = OnlineMode.Messages.Events.VariableValueParsingFailedEvent;
using VariableValueWasResetEvent = PluginsBridge.Messages.Events.OnlineMode.VariableValueWasResetEvent;
using EBreakpointsAddedEvent = EditorModule.Messages.Events.OnlineMode.EnabledBreakpointsAddedEvent;
using EBreakpointsRemovedEvent = EditorModule.Messages.Events.OnlineMode.EnabledBreakpointsRemovedEvent;
using ConnectionSettingsAppliedEvent = EditorModule.Messages.Events.ConnectionSettingsAppliedEvent;
using DeviceConnectedEvent = DeviceCommunication.Messages.Events.DeviceConnectedEvent;
using DeviceConnectionLostEvent = DeviceCommunication.Messages.Events.DeviceConnectionLostEvent;
using DeviceDisconnectedEvent = DeviceCommunication.Messages.Events.DeviceDisconnectedEvent;
using ProjectCreatedEvent2 = EditorModule.Messages.Events.ProjectCreatedEvent;

namespace PluginsBridge.Infrastructure
{
    /// <summary>
    /// Holds only static mapping methods, so it is never instantiated for its state and needs no
    /// call order.
    /// </summary>
    internal class Translator
    {
        /// <summary>
        /// Builds the bus message field by field from the editor event. Breakpoint lists are mapped
        /// item by item through Application.Translator.From, and the array from ToArray is wrapped
        /// by ImmutableCollectionsMarshal.AsImmutableArray without a copy, so that array must stay
        /// referenced by nothing else. For example, an added event with two breakpoints gives a
        /// BreakpointsAddedEvent with the two translated breakpoints in the same order. Component,
        /// program-link, connection-applied, break-connection and name-mismatch events get
        /// projectId. The online-mode variable, monitoring and breakpoint-state events and
        /// ConnectionSettingsNotApplied do not take it.
        /// </summary>
        internal static MessageBus.Message From(EditorModule.MessageSystem.Event ev, System.Guid projectId)
        {
            // Each arm tests the runtime type, and the first match wins, so a derived event type
            // must sit above any arm for its base. ConnectionSettingsNotApplied copies
            // SenderPluginUrn into PluginUrn. BreakpointsStateChanged carries no data. The discard
            // arm also catches null.
            return ev switch
            {
                EBreakpointsAddedEvent e => new BreakpointsAddedEvent(ImmutableCollectionsMarshal.AsImmutableArray(e.Breakpoints.Select(Application.Translator.From).ToArray())),
                EBreakpointsRemovedEvent e => new BreakpointsRemovedEvent(ImmutableCollectionsMarshal.AsImmutableArray(e.Breakpoints.Select(Application.Translator.From).ToArray())),
                ComponentBecameUnavailableEvent e => new PluginsBridge.Messages.Events.ComponentBecameUnavailableEvent(e.ComponentUId, projectId),
                ComponentNameChangedEvent e => new PluginsBridge.Messages.Events.ComponentNameChangedEvent(e.SenderPluginUrn, e.OldName, Application.Translator.From(e.Component), projectId),
                EditorModule.Messages.Events.ProgramsLinkedToTaskEvent e => new ProgramsLinkedToTaskEvent(e.TaskComponentUId, e.ProgramNames, e.SenderPluginUrn, e.ProgramExecutionOrder, projectId),
                EditorModule.Messages.Events.ProgramLinkBecameInvalidEvent e => new ProgramLinkBecameInvalidEvent(e.TaskComponentUId, e.ProgramLinkOrder, e.ProgramName, e.ErrorTitle, e.ErrorMessage, e.Image, projectId),
                EditorModule.Messages.Events.ProgramLinkBecomeValidEvent e => new ProgramLinkBecomeValidEvent(e.TaskComponentUId, e.ProgramLinkOrder, e.ProgramName, e.Image, projectId),
                EditorModule.Messages.Events.ComponentErrorDetectedEvent e => new PluginsBridge.Messages.Events.ComponentErrorDetectedEvent(e.ComponentUId, projectId),
                EditorModule.Messages.Events.ComponentErrorFixedEvent e => new PluginsBridge.Messages.Events.ComponentErrorFixedEvent(e.ComponentUId, projectId),
                ConnectionSettingsAppliedEvent e => new PluginsBridge.Messages.Events.ConnectionSettingsAppliedEvent(e.Login, e.Password, e.IpAddress, e.Port, e.ConnectionSettingsComponentUId, projectId),
                EditorModule.Messages.Events.ConnectionSettingsNotAppliedEvent e => new PluginsBridge.Messages.Events.ConnectionSettingsNotAppliedEvent
                {
                    ConnectionSettingsComponentUId = e.ConnectionSettingsComponentUId,
                    PluginUrn = e.SenderPluginUrn
                },
                EditorModule.Messages.Events.BreakConnectionStartedEvent e => new PluginsBridge.Messages.Events.BreakConnectionStartedEvent(projectId),
                EditorModule.Messages.Events.ProgramUnlinkedFromTaskEvent e => new PluginsBridge.Messages.Events.ProgramUnlinkedFromTaskEvent(e.TaskComponentUId, e.ProgramName, e.ProgramExecutionOrder, projectId),
                EditorModule.Messages.Events.ProgramLinkOrderChangedEvent e => new PluginsBridge.Messages.Events.ProgramLinkOrderChangedEvent(e.TaskComponentUId, e.ProgramName, e.OldOrder, e.NewOrder, projectId),
                EditorModule.Messages.Events.OnlineMode.OnlineVariableCollectionChangedEvent e => new PluginsBridge.Messages.Events.OnlineMode.OnlineVariableCollectionChangedEvent(e.OwnerVariableUIds, e.ComponentUId),
                EditorModule.Messages.Events.OnlineMode.VariableValueChangedEvent e => new VariableValueChangedEvent(e.VariableUId, e.NewValue, e.IsForced, e.IsWriteImmediately),
                EditorModule.Messages.Events.OnlineMode.VariableValueWasResetEvent e => new VariableValueWasResetEvent(e.VariableUId),
                EditorModule.Messages.Events.OnlineMode.VariableForcingResetEvent e => new VariableForcingResetEvent(e.VariableUId),
                EditorModule.Messages.Events.ComponentNameMismatchWithFileNameDetectedEvent e => new NameMismatchWithFileNameDetectedEvent(e.ComponentUId, e.ComponentName, e.FileName, projectId),
                EditorModule.Messages.Events.ComponentNameMismatchWithFileNameFixedEvent e => new NameMismatchWithFileNameFixedEvent(e.ComponentUId, projectId),
                EditorModule.Messages.Events.OnlineMode.ProgramMonitoringStartedEvent e => new ProgramMonitoringStartedEvent(e.ProgramComponentUId, e.FileName),
                EditorModule.Messages.Events.OnlineMode.ProgramMonitoringStoppedEvent e => new ProgramMonitoringStoppedEvent(e.ProgramComponentUId),
                EditorModule.Messages.Events.OnlineMode.BreakpointsStateChangedEvent e => new PluginsBridge.Messages.Events.OnlineMode.BreakpointsStateChangedEvent(),
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Maps a bus command to a message forwarded to one editor plugin. A connect request is
        /// sent as a request for the plugin named by the command's URN to apply the settings
        /// component it names.
        /// </summary>
        internal static ForwardMessage To(MessageBus.Command command)
        {
            // A type pattern never matches null, so a null command falls to default and throws
            // like any unsupported command.
            switch (command)
            {
                case ConnectToDeviceCommand c:
                    // The URN picks which plugin receives the forwarded command, so a wrong URN
                    // sends the apply request to the wrong plugin.
                    var urn = c.ConnectionSettingsPluginUrn;
                    // Only the settings component id is carried over. Credentials and address stay
                    // with the plugin that owns that component.
                    var applyCommand = new EditorModule.Messages.Commands.ApplyConnectionSettingsCommand
                    {
                        ConnectionSettingsComponentUId = c.SettingsComponentUId
                    };
                    // Pairs the target URN with the payload so the caller can route the command
                    // without inspecting it.
                    return new ForwardMessage(urn, applyCommand);
                default:
                    // Any command other than ConnectToDeviceCommand is rejected here, so a new
                    // command type needs its own case above.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps bus events to editor events and returns them as object, so callers must handle the
        /// result by its runtime type. Every result sets SenderPluginUrn to default, meaning no
        /// editor plugin is named as the sender. Connection events copy login, password, IP address
        /// and port unchanged. Failure and lost-connection events also carry the error title and
        /// message. DeviceConnected adds device name, model, modification, version and the
        /// application-running and autorun flags.
        /// </summary>
        internal static object To(MessageBus.Event @event)
        {
            // The discard arm throws for null and for any unmapped event, so callers must filter
            // events before calling. The ProjectCreatedEvent alias names the bus type, and
            // ProjectCreatedEvent2 names the editor type built from it, keeping only FileName. The
            // variable events copy the variable and component ids, and the parsing failure adds
            // its error message.
            return @event switch
            {
                ProjectCreatedEvent e => new ProjectCreatedEvent2
                {
                    SenderPluginUrn = default,
                    FileName = e.FileName
                },
                StartPollingFailedEvent e => new EditorModule.Messages.Events.StartPollingFailedEvent
                {
                    SenderPluginUrn = default,
                    ErrorMessage = e.ErrorMessage,
                    ErrorTitle = e.ErrorTitle,
                    IpAddress = e.IpAddress,
                    Login = e.Login,
                    Password = e.Password,
                    Port = e.Port
                },
                DeviceDisconnectedEvent e => new EditorModule.Messages.Events.DeviceDisconnectedEvent
                {
                    SenderPluginUrn = default,
                    IpAddress = e.IpAddress,
                    Login = e.Login,
                    Password = e.Password,
                    Port = e.Port
                },
                DeviceConnectionLostEvent e => new EditorModule.Messages.Events.DeviceConnectionLostEvent
                {
                    SenderPluginUrn = default,
                    Port = e.Port,
                    Login = e.Login,
                    Password = e.Password,
                    IpAddress = e.IpAddress,
                    ErrorMessage = e.ErrorMessage,
                    ErrorTitle = e.ErrorTitle
                },
                DeviceConnectedEvent e => new EditorModule.Messages.Events.DeviceConnectedEvent
                {
                    SenderPluginUrn = default,
                    DeviceName = e.DeviceName,
                    DeviceModel = e.DeviceModel,
                    DeviceModification = e.DeviceModification,
                    DeviceVersion = e.DeviceVersion,
                    IpAddress = e.IpAddress,
                    IsApplicationRunning = e.IsApplicationRunning,
                    IsAutorunMode = e.IsAutorunMode,
                    Login = e.Login,
                    Password = e.Password,
                    Port = e.Port
                },
                global::OnlineMode.Messages.Events.VariableWrittenEvent e => new EditorModule.Messages.Events.OnlineMode.VariableWrittenEvent
                {
                    SenderPluginUrn = default,
                    VariableUId = e.VariableUId,
                    ComponentUId = e.ComponentUId
                },
                VariableReadyToWriteToDeviceEvent e => new EditorModule.Messages.Events.OnlineMode.VariableReadyToWriteToDeviceEvent
                {
                    SenderPluginUrn = default,
                    VariableUId = e.VariableUId,
                    ComponentUId = e.ComponentUId
                },
                VariableValueParsingFailedEvent e => new EditorModule.Messages.Events.OnlineMode.VariableValueParsingFailedEvent
                {
                    SenderPluginUrn = default,
                    VariableUId = e.VariableUId,
                    ComponentUId = e.ComponentUId,
                    ErrorMessage = e.ErrorMessage
                },
                _ => throw new NotSupportedException()
            };
        }
    }
}
