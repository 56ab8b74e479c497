/*
 * Command carrying a ready list of variables to add; the list is stored unchecked.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class AddNewVariables : AggregateCommand
{
    public AddNewVariables(FList<Variable> variables)
    {
        Variables = variables;
    }

    public FList<Variable> Variables { get; }
}
