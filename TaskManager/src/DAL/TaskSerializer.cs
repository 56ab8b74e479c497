/*
 * Writes and reads task files: the task's settings (id, name, type, period, priority and the
 * ordered program links) as indented JSON. Writes (WriteTaskFile, sent) run one at a time and
 * hand back their outcome; reads (ReadTaskFile, asked) answer None for a missing file and a
 * failure for a file that cannot be read or holds no task.
 */
using System.Text.Json;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using TaskManager.Application;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages;

namespace TaskManager.DAL;

internal sealed class TaskSerializer : BaseReplyAgent
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    private readonly IFileSystemService _fileSystem;

    public TaskSerializer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IFileSystemService fileSystem)
        : base(errorHandler, logAgent)
    {
        _fileSystem = fileSystem;
        RegisterHandler<WriteTaskFile>(Handle);
        RegisterAskHandler<ReadTaskFile, Result<Option<TaskSnapshot>>>(Handle);
    }

    private async Task Handle(WriteTaskFile c)
    {
        var written = await Prelude.TryCatch(() => _fileSystem.WriteAllText(c.Task.FileName, JsonSerializer.Serialize(c.Task, Options)));
        await c.OnWritten(written);
    }

    private async Task<Result<Option<TaskSnapshot>>> Handle(ReadTaskFile q)
    {
        if (!_fileSystem.Exists(q.FileName))
            return Prelude.Ok<Option<TaskSnapshot>>(Prelude.None);

        return await Prelude.TryCatch(async () =>
        {
            var task = JsonSerializer.Deserialize<TaskSnapshot>(await _fileSystem.ReadAllText(q.FileName), Options)
                       ?? throw new InvalidDataException($"{q.FileName} holds no task.");
            return (Option<TaskSnapshot>)(task with { FileName = q.FileName });
        });
    }
}
