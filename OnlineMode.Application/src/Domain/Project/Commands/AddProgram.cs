/*
 * Command carrying one Program, which the project adds at the front of its program list.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Project.Commands;

internal class AddProgram : AggregateCommand
{
    public AddProgram(Program program)
    {
        Program = program;
    }

    public Program Program { get; }
}
