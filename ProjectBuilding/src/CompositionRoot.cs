/*
 * The project-building context as the main kernel builds it (endpoint "ProjectBuildingContext").
 * No message is addressed to it: Project > Build and Write go to ProjectTree, whose
 * BuildProjectService builds (006 SourceGenerator, then fort through FortProxy). It handles no
 * event, a command sent to it fails (the broker hands that failure to UnhandledError) and its
 * errors go to the host's error agent.
 */
using AgentModel.Contract;
using MessageBus;

namespace ProjectBuilding;

public class CompositionRoot(IAgent<Exception> errorHandler) : MessageEndPoint
{
    public override Task UnhandledError(Exception exception) => errorHandler.Send(exception);
}
