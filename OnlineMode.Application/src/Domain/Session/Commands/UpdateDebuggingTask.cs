/*
 * Command carrying an optional DebuggingTask, so either a task or none can be passed.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Domain.Session.Commands;

internal class UpdateDebuggingTask : AggregateCommand
{
    public UpdateDebuggingTask(Option<DebuggingTask> task) => Task = task;

    internal Option<DebuggingTask> Task { get; }
}
