/*
 * Command carrying an optional prepared value for one variable; unlike most commands here, the
 * variable id is not checked for Guid.Empty.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class UpdateVariablePreparedValue : AggregateCommand
{
    public UpdateVariablePreparedValue(Guid variableId, Option<PreparedValue> value)
    {
        VariableId = variableId;
        Value = value;
    }

    public Guid VariableId { get; }
    public Option<PreparedValue> Value { get; }
}
