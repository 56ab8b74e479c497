/*
 * The agents that apply a plug-in's changes of task links to the project: programs linked (those
 * not linked yet are put at their execution order; ProgramLinkedToTaskEvent per link), a program
 * unlinked (ProgramUnlinkedFromTaskEvent), a link moved.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;

internal sealed class ProgramsLinkedToTaskEventHandler : ProjectChangeAgent<ProgramsLinkedToTask>
{
    public ProgramsLinkedToTaskEventHandler(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository, IMessageBus messageBus) : base(errorHandler, logAgent, projectRepository, messageBus)
    {
        // A task that cannot be found yields an empty list of links, so every reported name counts
        // as new and goes to LinkPrograms.
        RegisterHandler<ProgramsLinkedToTask>(c => Change(project =>
        {
            var linked = project.Find(c.TaskComponentUId).Match(task => task.ProgramLinks, () => ImmutableArray<string>.Empty);
            // Each name takes the execution order at its own position, and a name past the end of
            // ProgramExecutionOrder gets int.MaxValue so it sorts last. Example: names A, B, C
            // with orders 2, 0 give A→2, B→0, C→int.MaxValue; if B is already linked (case
            // ignored), LinkPrograms gets orders [2, int.MaxValue] and names [A, C].
            var newLinks = c.ProgramNames
                .Select((name, i) => (Name: name, Order: i < c.ProgramExecutionOrder.Length ? c.ProgramExecutionOrder[i] : int.MaxValue))
                .Where(link => !linked.Contains(link.Name, StringComparer.OrdinalIgnoreCase))
                .OrderBy(link => link.Order)
                .ToList();
            // When every name is already linked, LinkPrograms is not called, so a repeated report
            // does not link a program twice.
            return newLinks.Count == 0
                ? Prelude.Ok()
                : project.LinkPrograms(c.TaskComponentUId, [.. newLinks.Select(link => link.Order)], [.. newLinks.Select(link => link.Name)]);
        }));
    }
}

internal sealed class ProgramUnlinkedFromTaskEventHandler : ProjectChangeAgent<ProgramUnlinkedFromTask>
{
    public ProgramUnlinkedFromTaskEventHandler(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository, IMessageBus messageBus) : base(errorHandler, logAgent, projectRepository, messageBus)
    {
        // UnlinkProgram is called only when the component is a task that holds the link (case
        // ignored); anything else returns Ok, so a report for a link that is already gone is not
        // sent to the error agent.
        RegisterHandler<ProgramUnlinkedFromTask>(c => Change(project =>
            project.Find(c.TaskComponentUId).Match(task => task.Kind == ComponentKind.Task && task.ProgramLinks.Contains(c.ProgramName, StringComparer.OrdinalIgnoreCase), () => false)
                ? project.UnlinkProgram(c.TaskComponentUId, c.ProgramName)
                : Prelude.Ok()));
    }
}

internal sealed class ProgramLinkOrderChangedEventHandler : ProjectChangeAgent<ProgramLinkOrderChanged>
{
    public ProgramLinkOrderChangedEventHandler(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository, IMessageBus messageBus) : base(errorHandler, logAgent, projectRepository, messageBus)
    {
        // The move is handed straight to MoveProgramLink; if the project refuses it, Change sends
        // the error to the error agent and publishes nothing.
        RegisterHandler<ProgramLinkOrderChanged>(c => Change(project => project.MoveProgramLink(c.TaskComponentUId, c.ProgramName, c.NewOrder)));
    }
}
