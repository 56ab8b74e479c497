/*
 * Creates an orchestrator that enables online mode for a project given by id and revision, and
 * reports an EnableOnlineModeResult on the supplied return channel.
 */
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application;

public interface IEnableOnlineModeServiceFactory
{
   IOrchestrator Create(IMessageChannel<EnableOnlineModeResult> returnChannel, Guid projectUid, string projectRevision,
                        CompletionHeader header);
}
