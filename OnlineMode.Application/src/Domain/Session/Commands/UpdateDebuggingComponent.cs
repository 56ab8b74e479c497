/*
 * Command carrying an optional DebuggingComponent, so a caller can pass either a component or
 * none.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class UpdateDebuggingComponent : AggregateCommand
{
    public UpdateDebuggingComponent(Option<DebuggingComponent> component) => Component = component;
    internal Option<DebuggingComponent> Component { get; }
}
