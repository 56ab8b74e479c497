/*
 * Releases forced variables on the device and then records the release in the session. Both entry
 * points first ask the session repository for the session id and the hashes to release, then send
 * an UnforceOnlineVariables request through the language-server dispatcher. The session update is
 * left to the OnUnforced callback, so local state changes only after the device side reports back.
 * Each update registers a handler for the session's AllVariablesUnforced event that publishes
 * AllVariablesUnforcedEvent on the message bus.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using MessageBus;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Events;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Messages.Events;
using static FunctionalProgramming.OptionExtensions;
using Session = OnlineMode.Application.Domain.Session.Session;
using Task = System.Threading.Tasks.Task;
namespace OnlineMode.Application
{
    internal sealed class UnforceVariablesService : IUnforceVariablesService
    {
        private readonly IRepositoryAgent<Session> _sessionRepository;
        private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
        private readonly IMessageBus _messageBus;
        private readonly IDomainHandlers _domainHandlers;
        public UnforceVariablesService(IRepositoryAgent<Session> sessionRepository,
            IAgent<ILanguageServerMessage> lspDispatcher,
            IMessageBus messageBus,
            IDomainHandlers domainHandlers)
        {
            _sessionRepository = sessionRepository;
            _lspDispatcher = lspDispatcher;
            _messageBus = messageBus;
            _domainHandlers = domainHandlers;
        }
        public Task UnforceVariableBy(Guid variableId)
        {
            // The variable is looked up by its Guid, and the device message carries the variable's
            // hash, but the callback later updates the session by Guid. If the variable is not
            // found, the lambda throws InvalidOperationException.
            return _sessionRepository.Ask<Option<int>>(new LoadSessionId()).Tap(sessionId =>
            {
                return _sessionRepository.Ask<Option<Variable>>(new LoadVariableById(variableId)).Match(variable =>
                {
                    return _lspDispatcher.Send(new UnforceOnlineVariables()
                    {
                        SessionId = sessionId,
                        VariableHashes = ImmutableCollectionsMarshal.AsImmutableArray(new[] { variable.Hash }),
                        OnUnforced = () => HandleUnforced(ImmutableCollectionsMarshal.AsImmutableArray(new[] { variableId }))
                    });
                }, () => throw new InvalidOperationException());
            }).Ignore();
        }
        public Task UnforceAll()
        {
            return _sessionRepository.Ask<Option<int>>(new LoadSessionId()).Tap(sessionId =>
            {
                // The hash list is turned into an option. When it is absent the lambda throws
                // InvalidOperationException, while an empty list still produces a request with an
                // empty hash array.
                return _sessionRepository.Ask<FList<string>>(new LoadForcedVariableHashes()).AsOption<FList<string>>().Match(forcedVariableUIds =>
                {
                    return _lspDispatcher.Send(new UnforceOnlineVariables()
                    {
                        SessionId = sessionId,
                        VariableHashes = ImmutableCollectionsMarshal.AsImmutableArray(forcedVariableUIds.ToArray()),
                        OnUnforced = HandleAllVariablesUnforced
                    });
                }, () => throw new InvalidOperationException());
            }).Ignore();
        }
        private Task HandleUnforced(ImmutableArray<Guid> unforcedOnDeviceVariableIds)
        {
            // AllVariablesUnforcedEvent is published only if executing UnforceVariables raises
            // AllVariablesUnforced in the session, so releasing one variable may publish nothing.
            return _sessionRepository.Send(new UpdateSession(session =>
            {
                return Task.CompletedTask.Then(() => session.Execute(new OnlineMode.Application.Domain.Session.Commands.UnforceVariables(unforcedOnDeviceVariableIds)));
            }, _domainHandlers.RegisterTransactionalHandler<AllVariablesUnforced>(_ =>
            {
                return _messageBus.Send(new AllVariablesUnforcedEvent());
            })));
        }
        private Task HandleAllVariablesUnforced()
        {
            return _sessionRepository.Send(new UpdateSession(session =>
            {
                return Task.CompletedTask.Then(() => session.Execute(new OnlineMode.Application.Domain.Session.Commands.UnforceAllVariables()));
            }, _domainHandlers.RegisterTransactionalHandler<AllVariablesUnforced>(_ =>
            {
                return _messageBus.Send(new AllVariablesUnforcedEvent());
            })));
        }
    }
}
