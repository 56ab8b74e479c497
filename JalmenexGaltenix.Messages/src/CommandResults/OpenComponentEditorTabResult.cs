/*
 * Reply to OpenComponentEditorTabCommand: made by AsSuccessfully when the tab is open, by
 * AsFailure otherwise; Handle runs the callback of the outcome it holds.
 */
using MessageBus;

namespace JalmenexGaltenix.Messages.CommandResults;

public sealed class OpenComponentEditorTabResult : Message
{
    private readonly bool _isFailure;

    private OpenComponentEditorTabResult(bool isFailure)
    {
        _isFailure = isFailure;
    }

    public static OpenComponentEditorTabResult AsSuccessfully() => new(false);

    public static OpenComponentEditorTabResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) =>
        _isFailure ? onFailure() : onSuccess();
}
