/*
 * Runs a saga whose steps are queued by whichever configure command arrives: the add sequence or
 * the remove sequence. Each step ends by calling ContinueSaga or SagaFailure, often from a
 * callback that the session or project repository, the language-server dispatcher, the polling
 * dispatcher or the message bus invokes later. Steps share state through the fields below, and
 * later steps unwrap Options that earlier steps filled, so the registration order is a
 * precondition. The outcome reaches the caller through the context trigger.
 */
using FunctionalProgramming;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using MessageBus;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Commands;
using OnlineMode.Application.Domain.Session.Events;
using OnlineMode.Application.Messages;
using OnlineMode.Application.Messages.ProjectRepository;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Messages.Events;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using static FunctionalProgramming.Prelude;
using SessionRepository = OnlineMode.Application.Messages.SessionRepository;

namespace OnlineMode.Application.UpdatePollingVariablesSaga;

class UpdatePollingVariablesOrchestrator : Orchestrator
{
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IAgent<IPollingVariableDispatcherMessage> _pollingVariableDispatcher;
    private readonly IRepositoryAgent<Session> _sessionRepository;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly UpdatePollingVariablesContext _context;
    
    /// <summary>
    /// These Options are filled by earlier steps and unwrapped by later ones. In the add path
    /// _removingVariableIds is never set, because only RemoveVariables assigns it.
    /// </summary>
    private Option<string> _fileName;
    private Option<int> _sessionId;
    private Option<FList<Variable>> _variables;
    private Option<ImmutableArray<Guid>> _removingVariableIds;
    /// <summary>
    /// Set only by the OnFailure callbacks of device requests (root and child variables).
    /// OnSagaFailed reads it to decide whether to publish LanguageServerFailedEvent, so repository
    /// or force-query failures never trigger that event.
    /// </summary>
    private bool _requestToDeviceFailed = false;

    private ImmutableArray<VariableItem> _receivedRootVariables = ImmutableArray<VariableItem>.Empty;
    private ImmutableArray<string> _forcedVariablesId = ImmutableArray<string>.Empty;
    /// <summary>
    /// Keyed by the owner's VariableId from the stored session variables. The whole dictionary is
    /// replaced once every child request has answered.
    /// </summary>
    private Dictionary<Guid, ImmutableArray<VariableItem>> _receivedChildVariables = new ();
    /// <summary>
    /// Cleared only by CanRequestVariables when no program exists for the component. The request
    /// steps are then skipped and the received collections stay empty, so RemoveVariables finds no
    /// received hashes and selects every stored variable of the component.
    /// </summary>
    private bool _canRequestVariables = true;

    public UpdatePollingVariablesOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IAgent<ILanguageServerMessage> lspDispatcher,
        IDomainHandlers domainHandlers,
        IMessageBus messageBus,
        IRepositoryAgent<Session> sessionRepository,
        IRepositoryAgent<Project> projectRepository,
        IAgent<IPollingVariableDispatcherMessage> pollingVariableDispatcher,
        UpdatePollingVariablesContext context,
        IReturnAddress returnAddress) : 
        base(errorHandler, logAgent)
    {
        _lspDispatcher = lspDispatcher;
        _pollingVariableDispatcher = pollingVariableDispatcher;
        _sessionRepository = sessionRepository;
        _projectRepository = projectRepository;
        _domainHandlers = domainHandlers;
        _messageBus = messageBus;
        _context = context;
        _returnAddress = returnAddress;
        // The handlers only queue steps and return a completed task; nothing is requested until
        // the saga runs them.
        RegisterHandler<ConfigureForAddVariables>(Handle);
        RegisterHandler<ConfigureForRemoveVariables>(Handle);
    }

    private Task Handle(ConfigureForAddVariables command)
    {
        // Order matters: RequestRootVariables unwraps _sessionId and _fileName, and
        // RequestChildVariables unwraps _variables, so the three load steps must come first.
        AddReadOnlyStep(nameof(LoadSessionId), LoadSessionId);
        AddReadOnlyStep(nameof(LoadVariables), LoadVariables);
        AddReadOnlyStep(nameof(LoadComponentFileName), LoadComponentFileName);
        AddReadOnlyStep(nameof(RequestRootVariables), RequestRootVariables);
        AddReadOnlyStep(nameof(RequestChildVariables), RequestChildVariables);
        AddPivotingStep(nameof(AddVariables), AddVariables);
        AddReadOnlyStep(nameof(RequestForceVariables), RequestForceVariables);
        AddRepeatableStep(nameof(UpdateForceVariables), UpdateForceVariables);
        return Task.CompletedTask;
    }
    
    private Task Handle(ConfigureForRemoveVariables command)
    {
        // Polling is paused before the session's variables are read and resumed only after the
        // session and plugin removals. CanRequestVariables takes the place of
        // LoadComponentFileName and sets the file name from the program's path.
        AddReadOnlyStep(nameof(LoadSessionId), LoadSessionId);
        AddCompensableStep(nameof(PausePolling), PausePolling, RollbackPausePolling);
        AddReadOnlyStep(nameof(LoadVariables), LoadVariables);
        AddReadOnlyStep(nameof(CanRequestVariables), CanRequestVariables);
        AddReadOnlyStep(nameof(RequestRootVariables), RequestRootVariables);
        AddReadOnlyStep(nameof(RequestChildVariables), RequestChildVariables);
        AddPivotingStep(nameof(RemoveVariables), RemoveVariables);
        AddRepeatableStep(nameof(RemoveVariablesFromPlugin), RemoveVariablesFromPlugin);
        AddRepeatableStep(nameof(ResumePolling), ResumePolling);
        AddReadOnlyStep(nameof(RequestForceVariables), RequestForceVariables);
        AddRepeatableStep(nameof(UpdateForceVariables), UpdateForceVariables);
        return Task.CompletedTask;
    }

    private Task PausePolling()
    {
        // ContinueSaga is handed to the dispatcher as a callback, so the saga advances when the
        // pause is acknowledged, not when Send returns.
        return _pollingVariableDispatcher.Send(new PausePolling(ContinueSaga));
    }
    
    private Task RollbackPausePolling()
    {
        // Restarts polling for the loaded session, then reports compensation. _sessionId is always
        // set here because LoadSessionId is queued before PausePolling.
        return _pollingVariableDispatcher.Send(new StartPoll(_sessionId.Unwrap()))
            .Then(CompensateSaga);
    }
    
    protected override Task OnSagaCompleted()
    {
        return _context.Trigger.Signal();
    }

    protected override Task OnSagaFailed()
    {
        // The trigger is signalled with an error first; the language-server event follows only
        // when a device request reported failure.
        return _context.Trigger.SignalError()
            .Then(() => _requestToDeviceFailed
                ? _messageBus.Send(new LanguageServerFailedEvent(Properties.Resources.LanguageServerFailedHeader, Properties.Resources.LanguageServerFailedMessage))
                : Task.CompletedTask
            );
    }

    protected override Task OnSagaRejected()
    {
        // A rejected saga signals the trigger as success, exactly like completion.
        return _context.Trigger.Signal();
    }

    private Task LoadSessionId()
    {
        // A None session id goes to SagaFailure, so every later Unwrap of _sessionId sees a value.
        return _sessionRepository.Ask<Option<int>>(new LoadSessionId())
            .Match(
                sessionId => Task.CompletedTask.Then(() => _sessionId = sessionId).Then(ContinueSaga),
                SagaFailure
            );
    }

    private Task LoadVariables()
    {
        // Converted to an Option so that the no-value case routes to SagaFailure instead of
        // continuing with no variables.
        return _sessionRepository.Ask<FList<Variable>>(new LoadVariables(_sessionId.Unwrap()))
            .AsOption()
            .Match(
                variables => Task.CompletedTask.Then(() => _variables = variables).Then(ContinueSaga),
                SagaFailure
            );
    }
    
    private Task LoadComponentFileName()
    {
        // A component without a file name fails the saga before any device request is made.
        return _projectRepository.Ask<Option<string>>(new LoadFileNameByComponentUId(_context.ComponentUId))
            .Match(
                fileName => Task.CompletedTask.Then(() => _fileName = fileName).Then(ContinueSaga),
                SagaFailure
            );
    }

    private Task CanRequestVariables()
    {

        // Unlike the other loads, a missing program does not fail the saga. It only disables the
        // device requests, and ContinueSaga runs in both branches.
        return _projectRepository
            .Ask<Option<Program>>(new LoadProgramByComponentUId(_context.ComponentUId))
            .Match(program =>
                {
                    _fileName = program.FilePath;
                },
                () =>
                {
                    _canRequestVariables = false;
                })
            .Then(ContinueSaga);

    }
    
    private Task RequestRootVariables()
    {
        // When requests are disabled, the step just advances, leaving _receivedRootVariables
        // empty.
        if (!_canRequestVariables)
        {
            return ContinueSaga();
        }

        // On failure the device flag is set before CompensateSaga, so OnSagaFailed also publishes the
        // language-server failure event.
        return _lspDispatcher.Send(new RequestRootOnlineVariables
        {
            FileName = _fileName.Unwrap(),
            SessionId = _sessionId.Unwrap(),
            OnSuccess = variables => Task.CompletedTask.Then(() => _receivedRootVariables = variables).Then(ContinueSaga),
            OnFailure = () => Task.CompletedTask.Then(() => _requestToDeviceFailed = true).Then(CompensateSaga)
        });
    }

    private Task RequestChildVariables()
    {
        if (!_canRequestVariables)
        {
            return ContinueSaga();
        }

        // For each stored variable, this looks up the stored variable whose VariableId equals its
        // OwnerUId, and Choose keeps the owners it finds. Roots point at the component id, so they
        // yield nothing unless a variable carries that id. An owner appears once per child: with
        // root A and children B and C owned by A, the list is [A, A]. That gives two requests and
        // a trigger count of 2, both writing the same key. If no owners are found, the saga
        // continues without requests.
        return _variables
            .ThrowIfNone()
            .Map(variables => variables
                .Choose(variable => variables.SingleOrDefault(v => v.VariableId == variable.OwnerUId).AsOption())
            )
            .Where(list => !list.IsEmpty)
            .Match(
                ownerVariables => Some(new ConcurrentDictionary<Guid, ImmutableArray<VariableItem>>())
                    .Select(childVariables => new { childVariables, trigger = Trigger.CreateByCount(ownerVariables.Count(), () => Task.CompletedTask.Then(() => _receivedChildVariables = childVariables.ToDictionary()).Then(ContinueSaga)) })
                    .Select(a => (ownerVariables, a.childVariables, a.trigger))
                    .Tap(tuple => tuple.ownerVariables.ForEach(async ownerVariable =>
                    {
                        // Each success stores the children under the owner's VariableId and counts
                        // one signal. A single failure fails the saga directly, even while other
                        // requests may still answer.
                        await _lspDispatcher.Send(new RequestChildrenVariables
                            {
                                SessionId = _sessionId.Unwrap(),
                                OwnerVariableHash = ownerVariable.Hash,
                                OnSuccess = children => Task.CompletedTask.Then(() => tuple.childVariables[ownerVariable.VariableId] = children).Then(tuple.trigger.Signal),
                                OnFailure = () => Task.CompletedTask.Then(() => _requestToDeviceFailed = true).Then(CompensateSaga)
                            }
                        );
                    }))
                    .Ignore(),
                ContinueSaga
            );
    }
    
    // 기존의 Session에는 없는 루트 변수와 자식 변수들을 추가
    private Task AddVariables()
    {
        // A received item counts as new when its Hash matches no stored variable's Hash by ordinal
        // comparison, across all components of the session. For example, stored {h1} and received
        // roots {h1, h2} add only h2. New roots get the component id as owner, and new children
        // get their parent's VariableId; all get fresh Guids. The update is sent through Tap, and
        // its callbacks continue or fail the saga.
        return _variables.ThrowIfNone()
            .Bind(variables =>
                Some(Fun<VariableItem, bool>(variableItem => variables.All(variable => !string.Equals(variable.Hash, variableItem.Hash, StringComparison.Ordinal))))
                .Select(notExistFunc => new
                    { notExistFunc, addingRootVariables = _receivedRootVariables.Where(notExistFunc) }
                )
                .Select(b => new
                {
                    b,
                    addingChildVariables = _receivedChildVariables.SelectMany(children => children.Value.Aggregate(
                        FList<(Guid parentId, VariableItem child)>.Empty,
                        (acc, current) => b.notExistFunc(current) ? acc.AddLast((children.Key, current)) : acc
                    ))
                })
                .Select(c => new SessionRepository.UpdateSession(
                        session => Task.CompletedTask
                            .Then(() => c.b.addingRootVariables
                                .Select(root => new Variable(Guid.NewGuid(), _context.ComponentUId, _context.ComponentUId, root.Hash, None))
                                .Concat(c.addingChildVariables.Select(child => new Variable(Guid.NewGuid(), child.parentId, _context.ComponentUId, child.child.Hash, None)))
                                .ToFList()
                            )
                            .Then(addingVariables => session.Execute(new AddNewVariables(addingVariables)))
                            .AsTask(),
                        null,
                        _ => ContinueSaga(),
                        SagaFailure))
            )
            .Tap(_sessionRepository.Send)
            .Ignore();
    }
    
    private Task RemoveVariables()
    {
        // Selects stored variables of this component whose Hash appears in neither the received
        // roots nor the received children. For example, component hashes h1, h2 and h3 with
        // received h1 and h3 select only h2's id. The ids are kept in _removingVariableIds for the
        // plugin step before the session update is sent.
        return _variables
            .ThrowIfNone()
            .Map(variables =>
                variables.Aggregate(
                    FList<Guid>.Empty,
                    (acc, current) => current.ComponentUId == _context.ComponentUId &&
                                      !_receivedRootVariables.Select(variable => variable.Hash).Concat(_receivedChildVariables.Values.SelectMany(children => children.Select(child => child.Hash))).Contains(current.Hash)
                        ? acc.AddLast(current.VariableId)
                        : acc
                )
            )
            .Tap(removingVariableIds => _removingVariableIds = removingVariableIds.ToImmutableArray())
            .Tap(removingVariableIds => _sessionRepository.Send(new SessionRepository.UpdateSession(
                    session => Task.CompletedTask.Then(() => session.Execute(new RemoveVariables(removingVariableIds))),
                    null,
                    _ => ContinueSaga(),
                    SagaFailure)
                )
            );
    }

    private Task RemoveVariablesFromPlugin()
    {
        // The single-message channel routes the plugin's result to ContinueSaga or SagaFailure, so
        // the saga waits for the plugin's answer. VariableIds unwraps the ids that RemoveVariables
        // stored.
        return _messageBus.Send(new RemoveOnlineVariablesCommand(_returnAddress.CreateSingleMessageChannel<RemoveOnlineVariablesResult>(r => r.Handle(ContinueSaga, SagaFailure)))
        {
            ComponentUId = _context.ComponentUId,
            PluginUrn = _context.PluginUrn,
            VariableIds = _removingVariableIds.Unwrap()
        });
    }
    
    private Task ResumePolling()
    {
        // Runs after the session update and the plugin removal have both been answered.
        return _pollingVariableDispatcher.Send(new StartPoll(_sessionId.Unwrap()))
            .Then(() => ContinueSaga());
    }
    
    private Task RequestForceVariables()
    {
        // OnFailure here does not set the device flag, so a failed force query fails the saga
        // without the language-server event.
        return _lspDispatcher.Send(new RequestForceVariables
        {
            SessionId = _sessionId.Unwrap(),
            OnSuccess = forcedVariablesId => Task.CompletedTask.Then(() => _forcedVariablesId = forcedVariablesId).Then(ContinueSaga),
            OnFailure = SagaFailure
        });
    }
    
    private Task UpdateForceVariables()
    {
        // The forced ids are copied into a new array before being handed to the session. Whether
        // ForcedOnlineVariablesDiscoveredEvent or AllVariablesUnforcedEvent is published depends
        // on which domain events UpdateForcedVariables raises during the transaction.
        return _sessionRepository.Send(new SessionRepository.UpdateSession(
            session => Task.CompletedTask.Then(() => session.Execute(new UpdateForcedVariables(ImmutableCollectionsMarshal.AsImmutableArray(_forcedVariablesId.AsSpan().ToArray())))),
            DomainEventHandlerExtension.AddTransactionalHandler<AllVariablesUnforced>(
                _domainHandlers.RegisterTransactionalHandler<ForcedVariableDiscovered>(
                    _ => _messageBus.Send(new ForcedOnlineVariablesDiscoveredEvent())
                ),
                _ => _messageBus.Send(new AllVariablesUnforcedEvent()),
                _domainHandlers),
            _ => ContinueSaga(),
            SagaFailure
        ));
    }
}
