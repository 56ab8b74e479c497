/*
 * Keeps the session's set of polled program variables in step with the language server. Each
 * handler runs a polling command on the session inside an UpdateSession message. When the session
 * raises ChildVariablesNotFound or RootVariablesNotFound, a registered handler asks the language
 * server for the missing variables. The reply comes back through HandleVariablesReceived as a
 * second session update that adds the variables by hash, while a failed request publishes
 * LanguageServerFailedEvent with texts from the resources instead of changing the session.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using MessageBus;
using OnlineMode.Application.Domain.Session.Commands;
using OnlineMode.Messages;
using AgentModel.Contract;
using AgentModel;
using OnlineMode.Messages.CommandResults;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Events;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Messages.OnlineMode;
using OnlineMode.Application.Messages;
using OnlineMode.Application.Messages.SessionRepository;
using static FunctionalProgramming.Prelude;
using Session = OnlineMode.Application.Domain.Session.Session;
namespace OnlineMode.Application
{
    internal class UpdateVariableCollectionService : IUpdateVariableCollectionService
    {
        private readonly IRepositoryAgent<Session> _sessionRepo;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IAgent<ILanguageServerMessage> _languageServerAgent;
        private readonly IMessageBus _messageBus;
        public UpdateVariableCollectionService(IRepositoryAgent<Session> sessionRepo,
            IAgent<ILanguageServerMessage> languageServerAgent,
            IDomainHandlers domainHandlers,
            IMessageBus messageBus)
        {
            _sessionRepo = sessionRepo;
            _languageServerAgent = languageServerAgent;
            _domainHandlers = domainHandlers;
            _messageBus = messageBus;
        }
        public Task Handle(OnlineMode.Application.Messages.UpdateVariableCollection c)
        {
            return _sessionRepo.Send(new UpdateSession(session =>
            {
                // The owner ids serve both as the collection to update and as part of the polling
                // specification for the component.
                return Task.CompletedTask.Then(() => session.Execute(new UpdatePollingVariableCollection(
                    c.OwnerVariableUIds,
                    new OnlineMode.Application.Domain.Session.PollingSpecification(c.ComponentUId, c.OwnerVariableUIds))));
            }, _domainHandlers.RegisterTransactionalHandler<ChildVariablesNotFound>(ev =>
            {
                // The session id and owner hash come from the raised event, and the owner and
                // component ids are carried into the success callback so the children are filed
                // under the right owner.
                return _languageServerAgent.Send(new RequestChildrenVariables()
                {
                    SessionId = ev.SessionId,
                    OwnerVariableHash = ev.OwnerVariableHash,
                    OnSuccess = children => HandleVariablesReceived(children, ev.OwnerVariableUId, ev.ComponentUId),
                    OnFailure = HandleFailed
                });
            })));
        }
        public Task Handle(RemoveProgramVariables command)
        {
            return _sessionRepo.Send(new UpdateSession(session =>
            {
                // Removal needs no reply from the language server, so no domain handler is
                // registered.
                return Task.CompletedTask.Then(() => session.Execute(new RemovePollingComponentVariables(command.ComponentUId)));
            }));
        }
        public Task Handle(AddProgramRootVariables command)
        {
            return _sessionRepo.Send(new UpdateSession(session =>
            {
                return Task.CompletedTask.Then(() => session.Execute(new AddPollingRootVariables(command.ComponentUId)));
            }, _domainHandlers.RegisterTransactionalHandler<RootVariablesNotFound>(ev =>
            {
                return _languageServerAgent.Send(new RequestRootOnlineVariables()
                {
                    FileName = command.FileName,
                    SessionId = ev.SessionId,
                    OnSuccess = variables => HandleVariablesReceived(variables, command.ComponentUId, command.ComponentUId),
                    OnFailure = HandleFailed
                });
            })));
        }
        private Task HandleVariablesReceived(ImmutableArray<VariableItem> variables,
            System.Guid ownerVariableId,
            System.Guid componentUId)
        {
            return _sessionRepo.Send(new UpdateSession(session =>
            {
                return Task.CompletedTask.Then(() =>
                {
                    variables.ForEach(item =>
                    {
                        // The choice ignores the option's value and depends only on the ids: with
                        // component C, owner C adds a root variable, while an owner V that differs
                        // from C adds a child of V. An empty array still sends an update, but it
                        // executes no command.
                        Some().IfElse(_ => ownerVariableId == componentUId, _ =>
                        {
                            session.Execute(new OnlineMode.Application.Domain.Session.Commands.AddNewRootVariable(componentUId, item.Hash));
                        }, _ =>
                        {
                            session.Execute(new AddNewChildVariable(ownerVariableId, componentUId, item.Hash));
                        });
                    });
                });
            }));
        }
        private Task HandleFailed()
        {
            return _messageBus.Send(new OnlineMode.Messages.Events.LanguageServerFailedEvent(Properties.Resources.LanguageServerFailedHeader, Properties.Resources.LanguageServerFailedMessage));
        }
    }
}
