/*
 * Reply to OpenProjectFromFileCommand with three outcomes: the project was opened, it could not be
 * opened, or it was saved by an IDE version this one cannot open. Handle runs the callback of the
 * outcome it holds, in that order.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class OpenProjectFromFileResult : Message
{
    private enum Outcome
    {
        Opened,
        Failed,
        VersionMismatch
    }

    private readonly Outcome _outcome;

    private OpenProjectFromFileResult(Outcome outcome)
    {
        _outcome = outcome;
    }

    public static OpenProjectFromFileResult AsSuccessfully() => new(Outcome.Opened);

    public static OpenProjectFromFileResult AsFailure() => new(Outcome.Failed);

    public static OpenProjectFromFileResult AsVersionMismatch() => new(Outcome.VersionMismatch);

    public Task Handle(Func<Task> onOpened, Func<Task> onFailure, Func<Task> onVersionMismatch) =>
        _outcome switch
        {
            Outcome.Opened => onOpened(),
            Outcome.Failed => onFailure(),
            _ => onVersionMismatch()
        };
}
