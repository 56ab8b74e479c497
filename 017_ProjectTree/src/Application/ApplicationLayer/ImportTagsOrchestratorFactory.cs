/*
 * The job of ImportTagsCommand: the slave device and the configurator device must be components of
 * the project (the latter of kind ConfiguratorDevice); the plug-in named by the command's URN then
 * imports the configurator device's tags into the slave device (PluginsBridge ImportTagsCommand,
 * with the configurator device's files) and its answer is the outcome. Replies ImportTagsResult.
 */
using AgentModel;
using FunctionalProgramming;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Properties;
using PluginsImportTagsCommand = PluginsBridge.Messages.Commands.ImportTagsCommand;
using PluginsImportTagsResult = PluginsBridge.Messages.CommandResults.ImportTagsResult;

namespace ProjectTree.Application.ApplicationLayer;

public interface IImportTagsOrchestratorFactory
{
    IOrchestrator Create(ImportTagsCommand command, CompletionHeader header);
}

internal sealed class ImportTagsOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IMessageBus messageBus,
    IReturnAddress returnAddress) : IImportTagsOrchestratorFactory
{
    public IOrchestrator Create(ImportTagsCommand command, CompletionHeader header) =>
        new ImportTagsOrchestrator(errorHandler, logAgent, projectRepository, messageBus, returnAddress, command, header);
}

internal sealed class ImportTagsOrchestrator : ProjectOrchestrator
{
    private readonly IReturnAddress _returnAddress;
    private readonly ImportTagsCommand _command;
    private OpenProject? _project;
    private ComponentSnapshot? _configuratorDevice;

    public ImportTagsOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        ImportTagsCommand command,
        CompletionHeader header) : base(errorHandler, logAgent, projectRepository, messageBus, header)
    {
        _returnAddress = returnAddress;
        _command = command;

        AddReadOnlyStep(nameof(FindDevices), FindDevices);
        AddReadOnlyStep(nameof(ImportTags), ImportTags);
    }

    private async Task FindDevices()
    {
        var project = await LoadOpenProject();
        if (!project.IsSome)
            return;

        _project = project.Unwrap();
        var components = _project.Project.Components;
        _configuratorDevice = components.Find(c => c.UniqueId == _command.ConfiguratorDeviceComponentUId);
        var reason = components.Find(c => c.UniqueId == _command.SlaveDeviceComponentUId) is null
            ? string.Format(Resources.ComponentNotFound, _command.SlaveDeviceComponentUId)
            : _configuratorDevice is null
                ? string.Format(Resources.ComponentNotFound, _command.ConfiguratorDeviceComponentUId)
                : _configuratorDevice.Kind != ComponentKind.ConfiguratorDevice
                    ? string.Format(Resources.NotAConfiguratorDevice, _configuratorDevice.Name)
                    : null;

        if (reason is null)
        {
            await ContinueSaga();
            return;
        }

        await ErrorHandler.Send(new InvalidOperationException(reason));
        await RejectSaga(reason);
    }

    private Task ImportTags() =>
        Bus.Send(new PluginsImportTagsCommand(
            _returnAddress.CreateSingleMessageChannel<PluginsImportTagsResult>(result => result.Handle(ContinueSaga, () => SagaFailure())))
        {
            PluginUrn = _command.PluginUrn,
            SlaveDeviceComponentUId = _command.SlaveDeviceComponentUId,
            ConfiguratorDeviceComponentUId = _command.ConfiguratorDeviceComponentUId,
            ConfiguratorDeviceFileNames = [.. _configuratorDevice!.FileNames.Select(_project!.FullPath)]
        });

    protected override Task Reply(bool isFailure) => _command.Header.ResultChannel.Send(new ImportTagsResult(isFailure));
}
