/*
 * Reply to ChangeFileNameByComponentNameCommand. It is made by AsSuccessfully or AsFailure, and
 * Handle runs the callback of the outcome it holds.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class ChangeFileNameByComponentNameResult : Message
{
    private readonly bool _isFailure;

    private ChangeFileNameByComponentNameResult(bool isFailure)
    {
        _isFailure = isFailure;
    }

    public static ChangeFileNameByComponentNameResult AsSuccessfully() => new(false);

    public static ChangeFileNameByComponentNameResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) =>
        _isFailure ? onFailure() : onSuccess();
}
