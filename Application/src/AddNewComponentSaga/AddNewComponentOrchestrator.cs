/*
 * Runs the adding of a component as a saga with three ordered steps: a read-only check that the
 * parent can take the target component, a compensable step that shows a placeholder in the project
 * tree and waits for the user, and a pivoting step that sends the add command on the message bus.
 * The presenter answers the second step with ContinueAdding or CancelAdding. A failed add command
 * compensates by removing the placeholder, and every end state completes the context's header.
 */
using System;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using Application.Messages;
using Application.Messages.ProjectTree;
using Application.Properties;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using static FunctionalProgramming.Prelude;
using static FunctionalProgramming.TaskEx;
using static FunctionalProgramming.OptionExtensions;
using ProjectTree.Messages.CommandResults;

namespace Application.AddNewComponentSaga;

internal sealed class AddNewComponentOrchestrator : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly AddNewComponentContext _context;

    /// <summary>
    /// Set to a fresh id when the placeholder is shown, then overwritten by the id in
    /// ContinueAdding; the cancel and rollback paths use it to remove that tree node.
    /// </summary>
    private Option<Guid> _newComponentUId;
    /// <summary>
    /// The instance name and device id arrive only with ContinueAdding, and AddComponent unwraps
    /// both, so that step must run only after this handler.
    /// </summary>
    private Option<string> _newComponentInstanceName;
    private Option<Guid> _deviceUniqueId;
    /// <summary>
    /// Only the capacity check sets this, so a user cancel rejects the saga without showing a
    /// warning box.
    /// </summary>
    private Option<string> _rejectReason;

    public AddNewComponentOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<AgentModel.Contract.LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        AddNewComponentContext context
    ) : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _context = context;

        RegisterHandler<ContinueAdding>(Handle);
        RegisterHandler<CancelAdding>(Handle);

        // The check continues on CanAddComponentResponse, stores the reason and rejects on
        // CanNotAddComponentResponse, and throws NotSupportedException for any other reply; the
        // placeholder step registers RollbackShowAddingViewModel as its compensation.
        AddReadOnlyStep(nameof(CheckComponentAddingPossibility), CheckComponentAddingPossibility);
        AddCompensableStep(nameof(ShowAddingViewModel), ShowAddingViewModel, RollbackShowAddingViewModel);
        AddPivotingStep(nameof(AddComponent), AddComponent);
    }

    /// <summary>
    /// Never continues the saga itself; it passes this orchestrator to the presenter, and the saga
    /// resumes only when ContinueAdding or CancelAdding is handled.
    /// </summary>
    private Task ShowAddingViewModel() =>
        Guid.NewGuid()
            .AsTask()
            .Peek(newComponentUId => _newComponentUId = newComponentUId)
            .Then(newComponentUId =>
                _context.ProjectTreePresenter.Send(
                    new ShowAddingComponent(
                        newComponentUId,
                        _context.ParentComponentUId,
                        _context.TemplateName,
                        _context.TargetComponentId,
                        _context.DisplayName,
                        this
                    )
                )
            );

    /// <summary>
    /// Replaces the generated id with the id in the message before continuing, so AddComponent uses
    /// the presenter's id.
    /// </summary>
    private Task Handle(ContinueAdding c) =>
        Task.CompletedTask.Then(() => _newComponentUId = c.NewComponentUId)
            .Then(() => _newComponentInstanceName = c.InstanceName)
            .Then(() => _deviceUniqueId = c.DeviceComponentUId)
            .Then(ContinueSaga);

    /// <summary>
    /// Removes the placeholder node before rejecting with the cancelled text.
    /// </summary>
    private Task Handle(CancelAdding c) =>
        _context.ProjectTreePresenter.Send(new RemoveComponentFromTree(_newComponentUId.Unwrap()))
            .Then(() => RejectSaga(Resources.AddingCancelled));

    private Task RollbackShowAddingViewModel() =>
        _context.ProjectTreePresenter.Send(new RemoveComponentFromTree(_newComponentUId.Unwrap()))
            .Then(CompensateSaga);

    protected override Task OnSagaCompleted() =>
        Task.CompletedTask.Then(() => _context.Header.Complete());

    protected override Task OnSagaFailed() =>
        Task.CompletedTask.Then(() => _context.Header.Complete());

    /// <summary>
    /// The warning box appears only when the capacity check stored a reason, and MatchAll then
    /// completes the header.
    /// </summary>
    protected override Task OnSagaRejected() =>
        _rejectReason
            .Tap(reason => _context.ProjectTreePresenter.Send(
                new ShowMessageView(
                    new MessageData(
                        reason,
                        MessageBoxButtons.Ok,
                        MessageBoxImages.Warning,
                        Resources.CannotAddComponentDueLimitHeader
                    )
                )
            ))
            .MatchAll(
                () => _context.Header.Complete()
            );

    protected override Task OnSagaCompensated() =>
        Task.CompletedTask.Then(() => _context.Header.Complete());

    protected override Task OnCompensationFailed(string stepName) =>
        Task.CompletedTask.Then(() => _context.Header.Complete());

    // Read-only step
    private Task CheckComponentAddingPossibility() => 
        _context
            .ProjectTreePresenter
            .Send(
                new CanAddComponentQuery(
                    _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<Message>(response => response switch
                {
                    CanAddComponentResponse r => ContinueSaga(),
                    CanNotAddComponentResponse r => (_rejectReason = r.Reason)
                                                        .AsTask()
                                                        .Then(() => RejectSaga(r.Reason)),
                    _ => throw new NotSupportedException()
                })), _context.ParentComponentUId, _context.TargetComponentId));

    /// <summary>
    /// Goes through the message bus rather than the presenter; a failure reply starts compensation,
    /// which removes the placeholder, while success continues past the last step.
    /// </summary>
    private Task AddComponent() =>
        _messageBus
            .Send(new AddNewComponentCommand(
                _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<AddNewComponentResult>(response => response.IsFailure
                ? CompensateSaga()
                : ContinueSaga()
            )),
                _newComponentUId.Unwrap(),
                _context.ParentComponentUId,
                _deviceUniqueId.Unwrap(),
                _context.TargetComponentId,
                _newComponentInstanceName.Unwrap()
            ));
}
