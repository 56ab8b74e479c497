/*
 * Sends a command asking online mode to show the current debugger location. A reply channel is
 * still attached so the result has somewhere to go, but its handler discards it. The task Show
 * returns is the one from sending the command.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;
using OnlineMode.Messages.Commands;
using System.Threading.Tasks;

namespace Application;

internal sealed class ShowDebuggerLocationService : IShowDebuggerLocationService
{
    private readonly IReturnAddress _returnAddress;
    private readonly IMessageBus _messageBus;

    public ShowDebuggerLocationService(IMessageBus messageBus, IReturnAddress returnAddress)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
    }

    public Task Show()
    {
        return _messageBus.Send(
                new ShowDebuggerLocationCommand(_returnAddress
                    .CreateHeader<ShowDebuggerLocationResult>(_returnAddress
                        .CreateSingleMessageChannel<ShowDebuggerLocationResult>(_ => Task.CompletedTask))));
    }
}
