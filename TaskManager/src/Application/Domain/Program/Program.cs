/*
 * A program of the project as the task manager knows it: its id and the instance name tasks link
 * it by.
 */
using AgentModel;
using FunctionalProgramming;

namespace TaskManager.Application.Domain.Program;

public sealed record ProgramSnapshot
{
    public Guid UniqueId { get; init; }

    public string InstanceName { get; init; } = string.Empty;
}

public sealed class Program(ProgramSnapshot state) : AggregateRoot<Guid>
{
    private ProgramSnapshot _state = state;

    public override Guid UniqueId => _state.UniqueId;

    public string InstanceName => _state.InstanceName;

    public ProgramSnapshot CreateSnapshot() => _state;

    public Result<Unit> Rename(string newInstanceName)
    {
        _state = _state with { InstanceName = newInstanceName };
        return Prelude.Ok();
    }
}
