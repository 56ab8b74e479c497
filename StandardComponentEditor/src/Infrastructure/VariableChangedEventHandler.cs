/*
 * When the variables of a component change, its editor tab shows the new list.
 */
using AgentModel;
using StandardComponentEditor.Application;
using StandardComponentEditor.Application.Domain.Variable;

namespace StandardComponentEditor.Infrastructure;

internal sealed class VariableChangedEventHandler(IShowVariableNamesService showVariableNames) : IDomainEventHandler<VariableChanged>
{
    public Task Handle(VariableChanged @event) => showVariableNames.Handle(new ShowVariableNames(@event.ComponentUId));
}
