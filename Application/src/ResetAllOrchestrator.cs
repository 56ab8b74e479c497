/*
 * Resets the application in four registered steps: plugins and extensions, then the project tree,
 * then online mode, then the views. Each step sends commands or messages and reports back through
 * ContinueSaga or SagaFailure once its replies arrive. The Orchestrator base drives these steps.
 * ResetAllContext is shared with the caller: its trigger is signalled by the saga completion and
 * failure hooks, and its main presenter is what the view step talks to.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using Ninject;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;
using ExtensionsCommands = ExtensionsBridge.Messages.Commands;
using ExtensionsCommandResults = ExtensionsBridge.Messages.CommandResults;
using PluginsCommands = PluginsBridge.Messages.Commands;
using PluginsCommandResults = PluginsBridge.Messages.CommandResults;

namespace Application;

internal class ResetAllOrchestrator : Orchestrator
{
    private readonly IMessageBus _messageBus;

    private readonly IReplyAgent _documentDock;
    private readonly IAgent _projectTreePresenter;
    private readonly IReturnAddress _returnAddress;
    private readonly ResetAllContext _context;

    public ResetAllOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReplyAgent documentDock,
        [InjectAgentAttribute(InjectingAgentType.ProjectTreePresenter)]
        IAgent projectTreePresenter,
        IReturnAddress returnAddress,
        ResetAllContext context
    )
        : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _documentDock = documentDock;
        _projectTreePresenter = projectTreePresenter;
        _returnAddress = returnAddress;
        _context = context;

        AddRepeatableStep(nameof(ResetPluginsAndExtensions), ResetPluginsAndExtensions);
        AddRepeatableStep(nameof(ResetProjectTree), ResetProjectTree);
        AddRepeatableStep(nameof(ResetOnlineMode), ResetOnlineMode);
        AddRepeatableStep(nameof(ResetViews), ResetViews);
    }


    private Task ResetPluginsAndExtensions()
    {
        // The count of 2 matches the two reply channels below. Each successful result calls Signal
        // and any failure calls SignalError, so the count must change if a command is added here
        // or removed.
        return Trigger.CreateByCount(2, ContinueSaga, SagaFailure)
            .Some()
            .Tap(
                trigger => _messageBus.Send(
                    new PluginsCommands.ResetPluginsCommand(
                        _returnAddress.CreateSingleMessageChannel<PluginsCommandResults.ResetPluginsResult>(
                            r => r.IsFailure ? trigger.SignalError() : trigger.Signal()))))
            .Tap(
                trigger => _messageBus.Send(
                    new ExtensionsCommands.ResetExtensionsCommand(
                        _returnAddress
                            .CreateSingleMessageChannel<ExtensionsCommandResults.ResetExtensionsResult>(r =>
                                r.IsFailure
                                    ? trigger.SignalError()
                                    : trigger.Signal()))));
    }

    private Task ResetProjectTree()
    {
        // The project tree reply is routed through a return-address header. A failed ResetResult
        // fails the saga and any other result continues it.
        return _messageBus.Send(new ResetCommand(
            _returnAddress.CreateHeader<ResetResult>(
                _returnAddress.CreateSingleMessageChannel<ResetResult>(r => r.IsFailure
                    ? SagaFailure()
                    : ContinueSaga()))));
    }

    private Task ResetOnlineMode()
    {
        // The channel is built first so the command's header can carry it. It accepts only the
        // OnlineMode result type, not the project tree's ResetResult of the same name.
        var channel = _returnAddress.CreateSingleMessageChannel<OnlineMode.Messages.CommandResults.ResetResult>(r => r.IsFailure ? SagaFailure() : ContinueSaga());
        var command = new OnlineMode.Messages.Commands.ResetCommand(_returnAddress.CreateHeader<OnlineMode.Messages.CommandResults.ResetResult>(channel)); 
        return _messageBus.Send(command);
    }

    private Task ResetViews()
    {
        // The trigger waits, with no timeout, for the states in ResetState.All. Only the two
        // presenter callbacks signal, each with its own state. Closing documents and updating the
        // device view send no signal.
        return
            Trigger.Create<ResetState>(ResetState.All, ContinueSaga, SagaFailure, AgentModel.Timeout.AsInfinite())
                .AsTask()
                .Peek(c => _documentDock.Send(Messages.CloseAllDocuments.Instance))
                .Peek(c => _context.MainPresenter.Send(new Messages.MainPresenter.UpdateDeviceViewModel(
                    ConnectionStatus.NotConnected,
                    Properties.Resources.DeviceIdentification_DeviceNotDefined,
                    false)))
                .Peek(trigger => _context.MainPresenter.Send(new Messages.MainPresenter.ResetProject(
                                                                 () => trigger.Signal(ResetState
                                                                         .MainPresenterReset))))
                .Peek(trigger => _projectTreePresenter.Send(new Messages.ProjectTree.ResetTree(() =>
                    trigger.Signal(ResetState.ProjecTreePresenterReset))));
    }

    protected override Task OnSagaCompleted()
    {
        // Saga success and failure are passed on to whoever holds the context trigger.
        return _context.Trigger.Signal();
    }

    protected override Task OnSagaFailed()
    {
        return _context.Trigger.SignalError();
    }
}
