/*
 * Command carrying one FunctionBlock, which the project adds at the front of its function block
 * list.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Project.Commands;

internal class AddFunctionBlock : AggregateCommand
{
    public AddFunctionBlock(FunctionBlock functionBlock)
    {
        FunctionBlock = functionBlock;
    }

    public FunctionBlock FunctionBlock { get; }
}
