/*
 * Creates an orchestrator that disables online mode, given a completion header, and reports a
 * DisableOnlineModeResult on the supplied return channel.
 */
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application;

public interface IDisableOnlineModeServiceFactory
{
   IOrchestrator Create(IMessageChannel<DisableOnlineModeResult> returnChannel, CompletionHeader header);
}
