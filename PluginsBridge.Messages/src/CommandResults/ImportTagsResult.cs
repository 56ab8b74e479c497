/*
 * Reply of the plug-in to ImportTagsCommand, built through AsSuccessfully or AsFailure; Handle runs
 * the callback of the outcome it holds.
 */
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class ImportTagsResult : Message
{
    private readonly bool _isFailure;

    private ImportTagsResult(bool isFailure) => _isFailure = isFailure;

    public static ImportTagsResult AsSuccessfully() => new(false);

    public static ImportTagsResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) => _isFailure ? onFailure() : onSuccess();
}
