/*
 * Removes one project component, optionally after a confirmation dialog. The constructor registers
 * two steps: reading whether confirmation is needed, then showing the dialog. A ConfigureFor call
 * appends one repeatable removal step and stores the ids that step needs. Each removal step sends
 * a command whose reply either fails the saga, when the result is marked failed, or continues it.
 * Every ending only completes the context header.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using Application.Messages.ProjectTree;
using DotnetApplicationSettings;
using FunctionalProgramming;
using AgentModel;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using UniformResourceName;

namespace Application;

public sealed class RemoveComponentService : Orchestrator, IRemoveComponentService
{
    private readonly ISettingsProvider _settingsProvider;
    private readonly IAgent _projectTreePresenter;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly RemoveComponentContext _context;

    /// <summary>
    /// Filled by ReadNeedConfirmation. ShowConfirmationView throws InvalidOperationException if it
    /// is still None, so the read step must run first.
    /// </summary>
    private Option<bool> _readSettingResult;
    /// <summary>
    /// Each ConfigureFor method fills only the fields its own step unwraps.
    /// ConfigureForConfiguratorDevice, for example, leaves _deviceComponentUId as None, which is
    /// fine because its step never reads that field.
    /// </summary>
    private Option<Guid> _deviceComponentUId;
    private Option<Guid> _taskComponentUId;
    private Option<Guid> _removingComponentUId;
    private Option<Urn> _consumerUrn;
    private Option<int> _programLinkOrder;
    private Option<string> _programName;

    public RemoveComponentService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        ISettingsProvider settingsProvider,
        IMessageBus messageBus,
        IAgent projectTreePresenter,
        IReturnAddress returnAddress,
        RemoveComponentContext context)
        : base(errorHandler, logAgent)
    {    
        _settingsProvider = settingsProvider;
        _messageBus = messageBus;
        _projectTreePresenter = projectTreePresenter;
        _returnAddress = returnAddress;
        _context = context;

        AddReadOnlyStep(nameof(ReadNeedConfirmation), ReadNeedConfirmation);
        AddPivotingStep(nameof(ShowConfirmationView), ShowConfirmationView);
    }
    
    /// <summary>
    /// Each ConfigureFor call appends another removal step and returns this, so the caller can
    /// start the configured saga directly.
    /// </summary>
    public IOrchestrator ConfigureForPou(Guid deviceComponentUId, Guid removingComponentUId, Urn pluginUrn)
    {
        _deviceComponentUId = deviceComponentUId;
        _removingComponentUId = removingComponentUId;
        _consumerUrn = pluginUrn;
        AddRepeatableStep(nameof(RemovePouFromProjectTree), RemovePouFromProjectTree);
        return this;
    }

    public IOrchestrator ConfigureForTask(Guid deviceComponentUId, Guid removingComponentUId, Urn pluginUrn)
    {
        _deviceComponentUId = deviceComponentUId;
        _removingComponentUId = removingComponentUId;
        _consumerUrn = pluginUrn;
        AddRepeatableStep(nameof(RemoveTaskFromProjectTree), RemoveTaskFromProjectTree);
        return this;
    }    
    
    public IOrchestrator ConfigureForConfiguratorDevice(Guid removingComponentUId, Urn extensionUrn)
    {
        _removingComponentUId = removingComponentUId;
        _consumerUrn = extensionUrn;
        AddRepeatableStep(nameof(RemoveConfiguratorDeviceFromProjectTree), RemoveConfiguratorDeviceFromProjectTree);
        return this;
    }    
    
    public IOrchestrator ConfigureForCommunicationComponent(Guid deviceComponentUId, Guid removingComponentUId, Urn pluginUrn)
    {
        _deviceComponentUId = deviceComponentUId;
        _removingComponentUId = removingComponentUId;
        _consumerUrn = pluginUrn;
        AddRepeatableStep(nameof(RemoveCommunicationComponentFromProjectTree), RemoveCommunicationComponentFromProjectTree);
        return this;
    }    
    
    /// <summary>
    /// A program link is identified by its task id, link order and program name rather than by a
    /// removing id and URN.
    /// </summary>
    public IOrchestrator ConfigureForProgramLink(Guid taskComponentUId, int linkOrder, string programName)
    {
        _taskComponentUId = taskComponentUId;
        _programLinkOrder = linkOrder;
        _programName = programName;
        AddRepeatableStep(nameof(RemoveProgramLinkFromTask), RemoveProgramLinkFromTask);
        return this;
    }

    private Task ReadNeedConfirmation()
    {
        // A setting that was never saved loads as null and becomes true, so the user is asked by
        // default. The key is dereferenced as non-null here.
        return _settingsProvider.LoadAs<bool>(_context.ConfirmationSettingKey!, CultureInfo.CurrentCulture)
                                .Then(needConfirmation => needConfirmation ?? true)
                                .Then(needConfirmation => _readSettingResult = needConfirmation)
                                .Then(ContinueSaga);
    }

    private Task ShowConfirmationView()
    {
        // When no confirmation is needed, the saga continues without a dialog. In the dialog
        // branch, !needConfirmation is always false. The dialog's answer is saved first as the
        // inverse of NotAskAnymore: ticking it saves "False", so the next read skips the dialog.
        // Only then does ContinueAction decide whether the saga continues or is rejected. The
        // setting is saved even when the user cancels.
        return _readSettingResult
            .ThrowIfNone<InvalidOperationException>()
            .IfElse(
                needConfirmation => !needConfirmation,
                _ => ContinueSaga(),
                needConfirmation => _projectTreePresenter.Send(
                    new ShowConfirmationView(
                        _context.DialogMessage!,
                        !needConfirmation,
                        dialogResult => _settingsProvider
                                        .Save(_context.ConfirmationSettingKey!, (!dialogResult.NotAskAnymore).ToString())
                                        .Then(() =>
                                            dialogResult.ContinueAction
                                                ? ContinueSaga()
                                                : RejectSaga("User choice")))));
    }
    
    private Task RemoveTaskFromProjectTree()
    {
        return _messageBus.Send(new RemoveTaskComponentCommand(
            CreateHeader(), 
            _removingComponentUId.Unwrap(), 
            _consumerUrn.Unwrap(),
            _deviceComponentUId.Unwrap()));
    }

    private Task RemovePouFromProjectTree()
    {
        return _messageBus.Send(new RemovePouComponentCommand(
            CreateHeader(), 
            _removingComponentUId.Unwrap(), 
            _consumerUrn.Unwrap(),
            _deviceComponentUId.Unwrap()));
    }

    private Task RemoveConfiguratorDeviceFromProjectTree()
    {
        return _messageBus.Send(new RemoveConfiguratorDeviceCommand(
            CreateHeader(), 
            _removingComponentUId.Unwrap(), 
            _consumerUrn.Unwrap()));
    }

    private Task RemoveCommunicationComponentFromProjectTree()
    {
        return _messageBus.Send(new RemoveCommunicationComponentCommand(
            CreateHeader(), 
            _removingComponentUId.Unwrap(), 
            _consumerUrn.Unwrap(),
            _deviceComponentUId.Unwrap()));
    }

    private Task RemoveProgramLinkFromTask()
    {
        return _messageBus.Send(new RemoveProgramLinkFromTaskCommand(
            CreateHeader(),
            _taskComponentUId.Unwrap(),
            _programLinkOrder.Unwrap(),
            _programName.Unwrap()));
    }  
    
    /// <summary>
    /// One reply channel shape serves every removal command. IsFailed maps to SagaFailure, and any
    /// other result continues the saga.
    /// </summary>
    private ReturnAddressHeader<RemoveComponentResult> CreateHeader()
    {
        return _returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<RemoveComponentResult>(
                result => result.IsFailed
                    ? SagaFailure()
                    : ContinueSaga()));
    }

    /// <summary>
    /// No presenter is notified on any outcome; completing the header is the only signal back to
    /// the caller.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }
    
    protected override Task OnSagaRejected()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }
}
