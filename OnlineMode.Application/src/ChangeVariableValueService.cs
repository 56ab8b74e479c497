/*
 * Changes a variable's value on the device in one of two modes: write it at once, or only verify
 * it and store it in the session as a prepared value for a later write. Both modes first load the
 * session id and the variable from the session repository, then go through the language-server
 * dispatcher. Failed verification or writing is published as a parsing-failed event. Success
 * updates the session aggregate. For each update, transactional domain handlers are registered
 * that turn the aggregate's domain events into message-bus events.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using MessageBus;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Events;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Messages.Events;

namespace OnlineMode.Application
{
    internal sealed class ChangeVariableValueService : IChangeVariableValueService
    {
        private readonly IRepositoryAgent<Session> _sessionRepository;
        private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
        private readonly IMessageBus _messageBus;
        private readonly IDomainHandlers _domainHandlers;

        public ChangeVariableValueService(
            IRepositoryAgent<Session> sessionRepository,
            IAgent<ILanguageServerMessage> lspDispatcher,
            IMessageBus messageBus,
            IDomainHandlers domainHandlers)
        {
            _sessionRepository = sessionRepository;
            _lspDispatcher = lspDispatcher;
            _messageBus = messageBus;
            _domainHandlers = domainHandlers;
        }

        /// <summary>
        /// Combines the session-id and variable lookups; if either comes back None, an
        /// InvalidOperationException is thrown and nothing reaches the device. For example,
        /// isWriteImmediately false with isForced true verifies the value with Fix set and stores
        /// it as a forced prepared value.
        /// </summary>
        public Task UpdateVariableValueBy(
            Guid variableId,
            string newValue,
            bool isForced,
            bool isWriteImmediately) =>
            Prelude.Lift<int, Variable>(
                (sessionId, variable) =>
                    isWriteImmediately
                        ? WriteVariableValue(sessionId, variable, newValue, isForced)
                        : PrepareVariableValue(sessionId, variable, newValue, isForced),
                _sessionRepository
                    .Ask<Option<int>>(new LoadSessionId())
                    .GetOrElse(() => throw new InvalidOperationException()),
                _sessionRepository
                    .Ask<Option<Variable>>(new LoadVariableById(variableId))
                    .GetOrElse(() => throw new InvalidOperationException()));

        /// <summary>
        /// Clears the variable's prepared value. If the aggregate then raises
        /// AllPreparedValuesRemoved, the bus receives AllPreparedValuesWrittenEvent, and
        /// AllVariablesUnforced becomes AllVariablesUnforcedEvent.
        /// </summary>
        public Task RemovePreparedVariableValueBy(Guid variableId) =>
            _sessionRepository.Send(
                new UpdateSession(session =>
                    Task.CompletedTask
                        .Then(() =>
                        {
                            session.Execute(new Domain.Session.Commands.UpdateVariablePreparedValue(variableId, Prelude.None));
                        }),
                    _domainHandlers
                        .RegisterTransactionalHandler<AllPreparedValuesRemoved>(_ =>
                            _messageBus.Send(new AllPreparedValuesWrittenEvent()))
                        .AddTransactionalHandler<AllVariablesUnforced>(_ =>
                            _messageBus.Send(new AllVariablesUnforcedEvent()), _domainHandlers)));

        /// <summary>
        /// Only asks the language server to check the value; nothing is written here, and the
        /// session changes only in HandleVariableVerified after success.
        /// </summary>
        private Task PrepareVariableValue(int sessionId, Variable variable, string newValue, bool isForced) =>
            _lspDispatcher.Send(
                new VerifyOnlineVariableValueCommand
                {
                    SessionId = sessionId,
                    VariableHash = variable.Hash,
                    Fix = isForced,
                    Value = newValue,
                    OnFailure = () =>
                        _messageBus.Send(
                            new VariableValueParsingFailedEvent(variable.VariableId, variable.ComponentUId,
                                Properties.Resources.FailureVariableValueValidation)),
                    OnSuccess = () => HandleVariableVerified(variable.VariableId, newValue, isForced)
                });
        
        /// <summary>
        /// Sends the value, hash and force flag in one write request; a rejected write is reported
        /// with the same event and message as a failed verification.
        /// </summary>
        private Task WriteVariableValue(int sessionId, Variable variable, string newValue, bool isForced) =>
            _lspDispatcher.Send(
                new WriteOnlineVariableValue
                {
                    SessionId = sessionId,
                    PreparedData = new LanguageServerProxy.Messages.OnlineMode.PreparedOnlineVariableData
                    {
                        VariableHash = variable.Hash,
                        Fix = isForced,
                        Value = newValue
                    },
                    OnFailure = () =>
                        _messageBus.Send(
                            new VariableValueParsingFailedEvent(variable.VariableId, variable.ComponentUId,
                                Properties.Resources.FailureVariableValueValidation)),
                    OnSuccessfully = () => HandleVariableWritten(variable.VariableId, variable.ComponentUId, isForced)
                });

        /// <summary>
        /// Stores the verified value and force flag as the variable's prepared value.
        /// VariableValuePrepared is published as ready-to-write for that variable and component,
        /// and VariablePreparedValueDiscovered becomes a bus event.
        /// </summary>
        private Task HandleVariableVerified(Guid variableId, string value, bool isForced) =>
            _sessionRepository.Send(
                new UpdateSession(session =>
                    Task.CompletedTask
                        .Then(() =>
                        {
                            session.Execute(new Domain.Session.Commands.UpdateVariablePreparedValue(variableId, new PreparedValue(value, isForced)));
                        }),
                    _domainHandlers
                        .RegisterTransactionalHandler<VariableValuePrepared>(ev =>
                            _messageBus.Send(new VariableReadyToWriteToDeviceEvent(ev.VariableId, ev.ComponentUId)))
                        .AddTransactionalHandler<VariablePreparedValueDiscovered>(_ =>
                            _messageBus.Send(new VariablePreparedValueDiscoveredEvent()), _domainHandlers)));

        /// <summary>
        /// Publishing VariableWrittenEvent and updating the session run concurrently through
        /// Task.WhenAll, so the event does not wait for the session update. The returned task ends
        /// when both are done.
        /// </summary>
        private Task HandleVariableWritten(Guid variableId, Guid componentUId, bool isForced) =>
            Task.WhenAll(
                _messageBus.Send(new VariableWrittenEvent(variableId, componentUId)),
                _sessionRepository.Send(
                    new UpdateSession(session =>
                        Task.CompletedTask
                            .Then(() =>
                            {
                                // The prepared value is cleared first, since the written value
                                // replaces it; the force state changes after that.
                                session.Execute(new Domain.Session.Commands.UpdateVariablePreparedValue(variableId, Prelude.None));
                            })
                            .Then(() => Prelude.Some(isForced).IfElse(fix => fix,
                                _ =>
                                {
                                    // isForced true: the variable is added to the forced set, and
                                    // ForcedVariableDiscovered becomes
                                    // ForcedOnlineVariablesDiscoveredEvent.
                                    session.Execute(new Domain.Session.Commands.ForceVariables([variableId]));
                                },
                                _ =>
                                {
                                    // isForced false: a plain write unforces the variable. If that
                                    // raises AllVariablesUnforced, the bus receives
                                    // AllVariablesUnforcedEvent.
                                    session.Execute(new Domain.Session.Commands.UnforceVariables([variableId]));
                                })),
                        _domainHandlers
                            .RegisterTransactionalHandler<AllPreparedValuesRemoved>(_ =>
                                _messageBus.Send(new AllPreparedValuesWrittenEvent()))
                            .AddTransactionalHandler<AllVariablesUnforced>(_ =>
                                _messageBus.Send(new AllVariablesUnforcedEvent()), _domainHandlers)
                            .AddTransactionalHandler<ForcedVariableDiscovered>(_ =>
                                _messageBus.Send(new ForcedOnlineVariablesDiscoveredEvent()), _domainHandlers))));
    }
}
