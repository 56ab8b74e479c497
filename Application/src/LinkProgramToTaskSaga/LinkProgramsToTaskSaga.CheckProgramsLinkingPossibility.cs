/*
 * The check step of LinkProgramsToTaskOrchestrator: asks ProjectTree over the message bus whether
 * the task can take the selected number of programs; the single reply (CanAddComponentResponse or
 * CanNotAddComponentResponse) continues or rejects the saga.
 */
using System.Threading.Tasks;
using MessageBus;

namespace Application.LinkProgramToTaskSaga;

internal sealed partial class LinkProgramsToTaskOrchestrator
{
    private Task CheckProgramsLinkingPossibility() =>
        SendCanLinkProgramsToTaskQuery(
            CreateCanLinkProgramsToTaskQuery(
                _returnAddress.CreateHeader(
                    _returnAddress.CreateSingleMessageChannel<Message>(HandleCanLinkProgramsToTaskResponse))));
}
