/*
 * Asks the project tree, over the message bus, to roll back changes to one component identified by
 * its UId and plugin URN. It runs the caller's callback when the reply comes back.
 */
using MessageBus;
using ProjectTree.Messages;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;
using System;
using System.Threading.Tasks;
using UniformResourceName;

namespace Application;

public class RollbackComponentChangesService : IRollbackComponentChangesService
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    
    public RollbackComponentChangesService(IMessageBus messageBus, IReturnAddress returnAddress)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
    }
    
    public Task RollbackComponentChanges(Guid componentUId, Urn pluginUrn, Func<Task> onCompleted)
    {
        // The result is ignored: onCompleted runs for any reply, success or failure.
        return _messageBus.Send(
            new RollbackComponentChangesCommand(
                _returnAddress.CreateSingleMessageChannel<RollbackComponentChangesResult>(
                    (RollbackComponentChangesResult _) => onCompleted()),
                componentUId,
                pluginUrn));
    }
}
