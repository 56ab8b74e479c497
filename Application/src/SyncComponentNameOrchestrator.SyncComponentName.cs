/*
 * The pivoting step of SyncComponentNameOrchestrator: sends the rename command built from the
 * context on the message bus, with a single-message reply channel whose SyncComponentNameResult
 * fails or continues the saga.
 */
using System.Threading.Tasks;
using ProjectTree.Messages.CommandResults;

namespace Application;

internal partial class SyncComponentNameOrchestrator
{
    private Task SyncComponentName() =>
        _messageBus.Send(
            Command(
                _returnAddress.CreateHeader(
                    _returnAddress.CreateSingleMessageChannel<SyncComponentNameResult>(HandleSyncComponentNameResult))));
}
