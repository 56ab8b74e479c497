/*
 * Writes the session's prepared variable values to the running device, then brings the session in
 * line, as a saga. The first step loads the variables that carry a prepared value and sends them
 * with the session id through the language server dispatcher. It stores them in _writtenVariables
 * only when the device side calls OnWritten. The second step reads that field to clear each
 * prepared value, force or unforce the variables, and publish events on the message bus. The
 * outcome is reported once on the context's return channel, and then the header is completed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode;
using MessageBus;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Commands;
using OnlineMode.Application.Domain.Session.Events;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Messages;
using OnlineMode.Messages.Events;
using static FunctionalProgramming.Prelude;
using Requests = LanguageServerProxy.Messages.OnlineMode.Requests;
using CommandResults = OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application;

internal sealed class WritePreparedValuesService : Orchestrator
{
    private readonly IRepositoryAgent<Session> _sessionRepository;
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IMessageBus _messageBus;
    private readonly IDomainHandlers _domainHandlers;
    private readonly WritePreparedValuesContext _context;
    /// <summary>
    /// Stays None until OnWritten fires, which lets UpdateSession tell whether a write was
    /// confirmed.
    /// </summary>
    private Option<FList<Variable>> _writtenVariables;

    public WritePreparedValuesService(IAgent<Exception> errorHandler,
                                      IAgent<LogMessage> logAgent,
                                      IRepositoryAgent<Session> sessionRepository,
                                      IAgent<ILanguageServerMessage> lspDispatcher,
                                      IMessageBus messageBus,
                                      IDomainHandlers domainHandlers,
                                      WritePreparedValuesContext context)
        : base(errorHandler, logAgent)
    {
        _sessionRepository = sessionRepository;
        _lspDispatcher = lspDispatcher;
        _messageBus = messageBus;
        _domainHandlers = domainHandlers;
        _context = context;

        // Registered in this order because UpdateSession depends on the variables that the write
        // step stores.
        AddPivotingStep(nameof(WriteOnlineVariableValues), WriteOnlineVariableValues);
        AddRepeatableStep(nameof(UpdateSession), UpdateSession);
    }

    /// <summary>
    /// An empty variable list rejects the saga instead of sending an empty request. Each variable
    /// is sent by hash with its prepared value and a Fix flag taken from IsForced; Unwrap assumes
    /// every loaded variable has a prepared value. ContinueSaga is called from OnWritten rather
    /// than here, so the saga advances only after the write is acknowledged.
    /// </summary>
    private Task WriteOnlineVariableValues() =>
        _sessionRepository.Ask<FList<Variable>>(new LoadVariablesWithPreparedValue())
                          .AsOption()
                          .Where(variables => variables.IsEmpty is false)
                          .IfNone(() => RejectSaga("Variable collection is empty"))
                          .Tap(variables => _sessionRepository
                                           .Ask<Option<int>>(new LoadSessionId())
                                           .Tap(sessionId => _lspDispatcher.Send(new Requests.WriteOnlineVariableValues
                                           {
                                               SessionId = sessionId,
                                               PreparedData = variables.Select(variable => new PreparedOnlineVariableData
                                                                       {
                                                                           VariableHash = variable.Hash,
                                                                           Value = variable.PreparedValue
                                                                                            .Unwrap()
                                                                                            .Value,
                                                                           Fix = variable.PreparedValue
                                                                                           .Unwrap()
                                                                                           .IsForced
                                                                       })
                                                                       .ToImmutableArray(),
                                               OnWritten = () => Task.CompletedTask.Then(() =>_writtenVariables = variables).Then(ContinueSaga)
                                           }))).Ignore();

    /// <summary>
    /// Throws InvalidOperationException if the write step never stored its variables. Within one
    /// UpdateSession transaction, every written variable has its prepared value set to None and a
    /// VariableWrittenEvent published. Then the non-forced variables are unforced and the forced
    /// ones forced, in that order. The registered domain handlers turn the
    /// AllPreparedValuesRemoved, AllVariablesUnforced and ForcedVariableDiscovered domain events
    /// into the matching message-bus events.
    /// </summary>
    private Task UpdateSession() =>
        _writtenVariables
           .ThrowIfNone<InvalidOperationException>()
           .Tap(writtenVariables => _sessionRepository.Send(new UpdateSession(
                                        session => Task.CompletedTask.Then(()=> writtenVariables.ForEach(variable => Task.CompletedTask
                                                                                  .Then(() => session.Execute(new UpdateVariablePreparedValue(variable.VariableId, None)))
                                                                                  .Then(() => _messageBus.Send(new VariableWrittenEvent(variable.VariableId, variable.ComponentUId)))))
                                                                                     .Then(() => SeparateVariableUIdsByForce(writtenVariables))
                                                            .Then(tuple => session.Execute(new UnforceVariables(tuple.preparedForceUnforce.ToImmutableArray())))
                                                            .Then(tuple => session.Execute(new ForceVariables(tuple.forceNeeded.ToImmutableArray()))),
                                        _domainHandlers
                                   .RegisterTransactionalHandler<AllPreparedValuesRemoved>(_ =>
                                        _messageBus.Send(new AllPreparedValuesWrittenEvent()))
                                   .AddTransactionalHandler<AllVariablesUnforced>(_ => _messageBus.Send(new AllVariablesUnforcedEvent()), _domainHandlers)
                                   .AddTransactionalHandler<ForcedVariableDiscovered>(_ => _messageBus.Send(new ForcedOnlineVariablesDiscoveredEvent()), _domainHandlers),
                                        _ => ContinueSaga(),
                                        SagaFailure)));

    /// <summary>
    /// Splits the variables by IsForced in one pass, prepending with AddFirst, so each list comes
    /// out in reverse input order. For example, A forced, B not forced and C forced gives
    /// forceNeeded [C, A] and preparedForceUnforce [B]. An empty input gives two empty lists.
    /// </summary>
    private static (FList<Guid> forceNeeded, FList<Guid> preparedForceUnforce) SeparateVariableUIdsByForce(FList<Variable> writtenVariables)
    {
        return writtenVariables.Aggregate((FList<Guid>.Empty, FList<Guid>.Empty),
                                          (tuple, variable) =>
                                          {
                                              var (forceNeeded, preparedForceUnforce) = tuple;
                                              return variable.PreparedValue.Unwrap().IsForced
                                                         ? (forceNeeded.AddFirst(variable.VariableId), preparedForceUnforce)
                                                         : (forceNeeded, preparedForceUnforce.AddFirst(variable.VariableId));
                                          });
    }

    /// <summary>
    /// Completed and rejected sagas report WasCancelled false, so an empty prepared set does not
    /// count as a cancellation; only failure reports true. The result is sent before the header is
    /// completed.
    /// </summary>
    protected override Task OnSagaCompleted()
        => _context.ReturnChannel.Send(new CommandResults.WriteAllPreparedValuesResult(WasCancelled: false)).Then(_context.Header.Complete);

    protected override Task OnSagaFailed()
        => _context.ReturnChannel.Send(new CommandResults.WriteAllPreparedValuesResult(WasCancelled: true)).Then(_context.Header.Complete);

    protected override Task OnSagaRejected()
        => _context.ReturnChannel.Send(new CommandResults.WriteAllPreparedValuesResult(WasCancelled: false)).Then(_context.Header.Complete);
}
