/*
 * Command carrying one Function, which the project adds at the front of its function list.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Project.Commands;

internal class AddFunction : AggregateCommand
{
    public AddFunction(Function function)
    {
        Function = function;
    }

    public Function Function { get; }
}
