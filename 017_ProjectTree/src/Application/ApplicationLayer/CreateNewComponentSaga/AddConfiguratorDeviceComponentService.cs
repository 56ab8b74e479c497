/*
 * The creation service of configurator devices, run as an agent: a configurator device is kept
 * by the configuration editor in "Configurator/<Name>.json" beside the project file, so that is
 * the component's file. AgentCreationService lets the add job call the agent as a creation
 * service.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

internal sealed class AddConfiguratorDeviceComponentService : BaseAgent
{
    public const string ConfiguratorFolder = "Configurator";

    public AddConfiguratorDeviceComponentService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        RegisterHandler<PrepareComponent>(c =>
            c.OnPrepared(c.Component with { FileNames = [Path.Combine(ConfiguratorFolder, c.Component.Name + ".json")] }));
    }
}

/// <summary>
/// Calls a creation agent (one taking PrepareComponent) as an IComponentCreationService.
/// </summary>
internal sealed class AgentCreationService(IAgent agent) : IComponentCreationService
{
    public async Task<Result<ComponentSnapshot>> Prepare(ComponentSnapshot component, OpenProject project)
    {
        var prepared = new TaskCompletionSource<Result<ComponentSnapshot>>(TaskCreationOptions.RunContinuationsAsynchronously);
        await agent.Send(new PrepareComponent(component, project, result =>
        {
            prepared.TrySetResult(result);
            return Task.CompletedTask;
        }));
        return await prepared.Task;
    }
}
