/*
 * The job of ImportTagsCommand: the slave device and the configurator device must be components of
 * the project (the latter of kind ConfiguratorDevice); the configuration editor gives the
 * configurator device's tag map (GetTagMapQuery, with the device's files; its failure fails the
 * job); the plug-in named by the command's URN then imports the tags into the slave device
 * (PluginsBridge ImportTagsCommand, with the configurator device's files and the tag map) and its
 * answer is the outcome. Replies ImportTagsResult.
 */
using AgentModel;
using FunctionalProgramming;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using ConfigurationEditor.Messages.Query;
using ConfigurationEditor.Messages.Responses;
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
    private readonly CompletionHeader _header;
    private OpenProject? _project;
    private ComponentSnapshot? _configuratorDevice;
    private string _tagMap = string.Empty;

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
        _header = header;

        AddReadOnlyStep(nameof(FindDevices), FindDevices);
        AddReadOnlyStep(nameof(GetTagMap), GetTagMap);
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

    private Task GetTagMap() =>
        Bus.Send(new GetTagMapQuery(_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<TagMapResponse>(response =>
        {
            _tagMap = response.TagMap;
            return response.IsFailure ? SagaFailure() : ContinueSaga();
        })))
        {
            ComponentUId = _configuratorDevice!.UniqueId,
            FileNames = [.. _configuratorDevice.FileNames.Select(_project!.FullPath)]
        });

    /// <summary>
    /// The project is not read any more, so the jobs and queries after this one go on at once: the
    /// plug-in may ask for the project tree (LoadProjectTreeQuery) while it imports.
    /// </summary>
    private Task ImportTags()
    {
        _header.Complete();
        return Bus.Send(new PluginsImportTagsCommand(
            _returnAddress.CreateSingleMessageChannel<PluginsImportTagsResult>(result => result.Handle(ContinueSaga, () => SagaFailure())))
        {
            PluginUrn = _command.PluginUrn,
            SlaveDeviceComponentUId = _command.SlaveDeviceComponentUId,
            ConfiguratorDeviceComponentUId = _command.ConfiguratorDeviceComponentUId,
            ConfiguratorDeviceFileNames = [.. _configuratorDevice!.FileNames.Select(_project!.FullPath)],
            TagMap = _tagMap
        });
    }

    protected override Task Reply(bool isFailure) => _command.Header.ResultChannel.Send(new ImportTagsResult(isFailure));
}
