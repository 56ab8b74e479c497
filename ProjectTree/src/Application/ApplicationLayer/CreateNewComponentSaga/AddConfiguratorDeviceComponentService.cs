/*
 * The creation service of configurator devices, run as an agent: the configuration editor makes
 * the device (AddNewDeviceCommand: the component's id and name, the project folder) from the
 * device its add request staged, and keeps it in "Configurator/<Name>.json" beside the project
 * file, so that is the component's file; the component is refused when the editor fails.
 * AgentCreationService lets the add job call the agent as a creation service.
 */
using AgentModel;
using AgentModel.Contract;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

internal sealed class AddConfiguratorDeviceComponentService : BaseAgent
{
    public const string ConfiguratorFolder = "Configurator";

    public AddConfiguratorDeviceComponentService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IMessageBus messageBus,
        IReturnAddress returnAddress) : base(errorHandler, logAgent)
    {
        RegisterHandler<PrepareComponent>(c => messageBus.Send(new AddNewDeviceCommand(returnAddress.CreateHeader(
            returnAddress.CreateSingleMessageChannel<AddNewDeviceResult>(result => c.OnPrepared(result.IsFailure
                ? (Result<ComponentSnapshot>)new InvalidOperationException($"The configuration editor could not add the device {c.Component.Name}.")
                : c.Component with { FileNames = [Path.Combine(ConfiguratorFolder, c.Component.Name + ".json")] }))))
        {
            CorrelationId = c.Component.UniqueId,
            DeviceName = c.Component.Name,
            Path = c.Project.Folder
        }));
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
