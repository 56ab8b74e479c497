/*
 * Runs a saga that links programs to a task component. The programs come either from a selection
 * view shown to the user or from a single dragged program. A check step then decides whether the
 * task may take that many links, and the pivoting step sends a command that adds them with
 * consecutive indexes. A refusal shows a warning with its reason, and completion, failure and
 * rejection all complete the caller's header.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using Application.Messages;
using Application.Messages.ProjectTree;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using static FunctionalProgramming.Prelude;

namespace Application.LinkProgramToTaskSaga
{
    /// <summary>
    /// Fixed inputs for one saga run: the header completed when the saga ends, the agent that
    /// receives view messages, the target task id and the first index given to new links.
    /// </summary>
    public readonly struct LinkProgramsToTaskContext
    {
        public LinkProgramsToTaskContext(CompletionHeader header, IAgent sender, Guid taskComponentUId, int startLinkIndex)
        {
            Header = header;
            Sender = sender;
            TaskComponentUId = taskComponentUId;
            StartLinkIndex = startLinkIndex;
        }

        internal Guid TaskComponentUId { get; }

        internal int StartLinkIndex { get; }

        internal IAgent Sender { get; }

        internal CompletionHeader Header { get; }
    }

    internal sealed partial class LinkProgramsToTaskOrchestrator : Orchestrator
    {
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;
        private readonly LinkProgramsToTaskContext _context;

        /// <summary>
        /// Set only by the program-selection setup; ShowSelectProgramView unwraps it, so that step
        /// needs this setup.
        /// </summary>
        private Option<string> _taskName;
        /// <summary>
        /// Filled from the dragged program or from the user's choice; LinkProgramsToTask throws
        /// InvalidOperationException if it is still None.
        /// </summary>
        private Option<FList<string>> _selectedProgramNames;
        /// <summary>
        /// Set only when the check refuses linking, so rejecting for an empty selection shows no
        /// warning box.
        /// </summary>
        private Option<string> _rejectUserMessage;

        public LinkProgramsToTaskOrchestrator(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, 
            LinkProgramsToTaskContext context, IMessageBus messageBus, IReturnAddress returnAddress)
            : base(errorHandler, logAgent)
        {
            _context = context;
            _messageBus = messageBus;
            _returnAddress = returnAddress;
        }

        /// <summary>
        /// Order matters here: the check needs the selection, and linking comes last as the
        /// pivoting step.
        /// </summary>
        internal void ConfigureForLinkWithProgramSelection(string taskName)
        {
            _taskName = taskName;

            AddReadOnlyStep(nameof(ShowSelectProgramView), ShowSelectProgramView);
            AddReadOnlyStep(nameof(CheckProgramsLinkingPossibility), CheckProgramsLinkingPossibility);
            AddPivotingStep(nameof(LinkProgramsToTask), LinkProgramsToTask);
        }

        internal void ConfigureForLinkByDragAndDrop(string programName)
        {
            _selectedProgramNames = FList.Empty.Add(programName);

            AddReadOnlyStep(nameof(CheckProgramsLinkingPossibility), CheckProgramsLinkingPossibility);
            AddPivotingStep(nameof(LinkProgramsToTask), LinkProgramsToTask);
        }

        /// <summary>
        /// A non-empty list is stored before the saga continues. An empty list rejects the saga
        /// with the no-program text, which is not stored as a warning.
        /// </summary>
        private Task ShowSelectProgramView()
        {
            return _context.Sender.Send(
                new Messages.ProjectTree.ShowSelectProgramView(_taskName.Unwrap(), list =>
                {
                    if (!list.IsEmpty)
                    {
                        return Task.CompletedTask.Then(() => _selectedProgramNames = list)
                            .Then(ContinueSaga);
                    }
                    else
                    {
                        return RejectSaga(Application.Properties.Resources.UserNotSelectAnyProgram);
                    }
                }));
        }

        /// <summary>
        /// Gives each name an index counting up from StartLinkIndex, for example start 3 with names
        /// A and B gives 3 and 4. ToImmutableArray runs the Select at once, so the increment runs
        /// once per name, and it changes only the lambda's own copy. The command is then sent with
        /// a reply address for AddProgramLinksToTaskResult.
        /// </summary>
        private Task LinkProgramsToTask()
        {
            return _selectedProgramNames.ThrowIfNone<InvalidOperationException>()
                .Map(selectedProgramNames => selectedProgramNames.ToImmutableArray())
                .Tap(selectedProgramNames
                        => Some(_context.StartLinkIndex)
                            .Map(startIndex => selectedProgramNames.Select(_ => startIndex++).ToImmutableArray())
                            .Tap(newLinkIndexes => SendAddProgramLinksToTaskCommand(
                                    new AddProgramLinksToTaskCommand(_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<AddProgramLinksToTaskResult>(HandleAddingProgramLinksToTaskResult)),
                                        _context.TaskComponentUId, newLinkIndexes, selectedProgramNames))))
                .Ignore();
        }

        /// <summary>
        /// Completion and failure both just complete the caller's header.
        /// </summary>
        protected override Task OnSagaCompleted()
        {
            return Task.CompletedTask
                .Then(() => _context.Header.Complete());
        }

        protected override Task OnSagaFailed()
        {
            return Task.CompletedTask
                .Then(() => _context.Header.Complete());
        }

        /// <summary>
        /// Shows a warning with the stored reason under the limit header text when a reason exists,
        /// then completes the header.
        /// </summary>
        protected override Task OnSagaRejected()
        {
            return _rejectUserMessage
                .Tap(rejectReason => _context.Sender.Send(
                    new Messages.ProjectTree.ShowMessageView(
                            new MessageData(
                                rejectReason, MessageBoxButtons.Ok,
                                MessageBoxImages.Warning, Application.Properties.Resources.CannotAddComponentDueLimitHeader))))
                .MatchAll(() => _context.Header.Complete());
        }

        /// <summary>
        /// A refusal stores its reason first, so the rejection handling can show it. Approval
        /// continues the saga, and any other response throws NotSupportedException.
        /// </summary>
        private Task HandleCanLinkProgramsToTaskResponse(Message response)
        {
            switch (response)
            {
                case CanNotAddComponentResponse canNotAddComponentResponse:
                    return Task.CompletedTask 
                        .Then(() => _rejectUserMessage = canNotAddComponentResponse.Reason)
                        .Then(() => RejectSaga(canNotAddComponentResponse.Reason));

                case CanAddComponentResponse _:
                    return ContinueSaga();

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sends the task id and selection size, for example 2 for two names; Unwrap requires a
        /// selection to exist already.
        /// </summary>
        private CanLinkProgramsToTaskQuery CreateCanLinkProgramsToTaskQuery(
            ReturnAddressHeader<Message> header)
        {
            return new CanLinkProgramsToTaskQuery(header,
                _context.TaskComponentUId, _selectedProgramNames.Unwrap().Count());
        }

        private Task SendCanLinkProgramsToTaskQuery(CanLinkProgramsToTaskQuery query)
        {
            return _messageBus.Send(query);
        }

        /// <summary>
        /// A failed result fails the saga; otherwise the saga continues.
        /// </summary>
        private Task HandleAddingProgramLinksToTaskResult(AddProgramLinksToTaskResult result)
        {
            return result.IsFailure
                        ? SagaFailure()
                        : ContinueSaga();
        }

        private Task SendAddProgramLinksToTaskCommand(AddProgramLinksToTaskCommand command)
        {
            return _messageBus.Send(command);
        }
    }
}
