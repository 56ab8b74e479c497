/*
 * ProjectTree's door on the bus (behind CompositionRoot, endpoint "ProjectTreeContext"). Each
 * command of ProjectTree.Messages starts its job; the jobs run one after another through the
 * confirming dispatcher, each completing its header when it has replied. The queries are answered
 * in the same order. The configuration editor's request to add a found device
 * (AddDeviceRequestCreatedEvent) is an add job too. Build, write-to-device and enable-online-mode
 * go to their agents. The plug-in events of PluginsBridge that change the project (links of
 * tasks, a renamed component) go to their agents as domain messages; an applied connection
 * setting starts device polling. A handler's error goes to the error agent.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using ConfigurationEditor.Messages.Events;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Application;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.ApplicationLayer.ChangeFileNameByComponentNameSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;
using ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;
using ProjectTree.Application.ApplicationLayer.OpenProjectSaga;
using ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;
using ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using PluginEvents = PluginsBridge.Messages.Events;

namespace ProjectTree.Infrastructure.Adapters;

/// <summary>
/// Every handler is registered in the constructor, and each handler only translates the message and
/// hands it on, so the adapter itself keeps no state of a job.
/// </summary>
internal sealed class MessageAdapter : MessageEndPoint
{
    /// <summary>
    /// Receives the errors that reach UnhandledError.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// One queue shared by every job and every query below, which is what puts them in a single
    /// order.
    /// </summary>
    private readonly IMessageDispatcherWithConfirmation _dispatcher;

    /// <summary>
    /// Each factory here builds a fresh orchestrator per message, and the IAgent parameters are
    /// told apart only by their InjectAgent role.
    /// </summary>
    public MessageAdapter(
        IAgent<Exception> errorHandler,
        IMessageDispatcherWithConfirmation dispatcher,
        IRepositoryAgent<Project> projectRepository,
        ICreateNewProjectOrchestratorFactory createNewProject,
        IOpenProjectOrchestratorFactory openProject,
        ISaveProjectServiceFactory saveProject,
        IResetServiceFactory reset,
        ICheckComponentAddingPossibilityService addingPossibility,
        IAddNewProjectComponentOrchestratorFactory addNewComponent,
        IRemoveComponentOrchestratorFactory removeComponent,
        IRemoveCommunicationComponentOrchestratorFactory removeCommunicationComponent,
        IUnlinkProgramFromTaskOrchestratorFactory unlinkProgram,
        IRenameComponentServiceFactory renameComponent,
        ISyncComponentNameOrchestratorFactory syncComponentName,
        IChangeFileNameByComponentNameOrchestratorFactory changeFileName,
        IRollbackComponentChangesFactory rollbackComponentChanges,
        IImportTagsOrchestratorFactory importTags,
        ILinkProgramsToTaskOrchestratorFactory linkPrograms,
        [InjectAgent(InjectingAgentType.BuildProjectService)] IAgent buildProjectService,
        [InjectAgent(InjectingAgentType.WriteProjectToDeviceService)] IAgent writeProjectToDeviceService,
        [InjectAgent(InjectingAgentType.EnableOnlineModeAgent)] IAgent enableOnlineModeService,
        [InjectAgent(InjectingAgentType.StartDevicePollingAgent)] IAgent startDevicePollingService,
        IAgent<ProgramsLinkedToTask> programsLinkedToTask,
        IAgent<ProgramUnlinkedFromTask> programUnlinkedFromTask,
        IAgent<ProgramLinkOrderChanged> programLinkOrderChanged,
        IAgent<ComponentNameChanged> componentNameChanged,
        AddRequestedDeviceService addRequestedDevice)
    {
        _errorHandler = errorHandler;
        _dispatcher = dispatcher;

        // Every factory gets the command and the dispatcher's completion header; the orchestrator
        // it builds must complete that header, or no later job or query in the queue ever starts.
        RegisterCommandHandler<CreateNewProjectCommand>(c => Run(header => createNewProject.Create(c, header)));
        RegisterCommandHandler<OpenProjectFromFileCommand>(c => Run(header => openProject.Create(c, header)));
        RegisterCommandHandler<SaveProjectCommand>(c => Run(header => saveProject.Create(c, header)));
        RegisterCommandHandler<ResetCommand>(c => Run(header => reset.Create(c, header)));

        // The check runs through the queue, with the overload that takes no header, so a job
        // queued earlier has finished before the possibility of adding is judged.
        RegisterCommandHandler<CanAddComponentQuery>(q => dispatcher.Forward(async () =>
            await Answer(q.Header, await addingPossibility.Check(q.ParentComponentUId, q.TargetComponentId))));
        RegisterCommandHandler<AddNewComponentCommand>(c => Run(header => addNewComponent.Create(c, header)));
        // An event, not a command, but it still takes a place in the same queue as the add jobs.
        RegisterEventHandler<AddDeviceRequestCreatedEvent>(e => dispatcher.Forward(async header =>
        {
            // When no add command comes out of the request, nothing is started, so the header is
            // completed here by hand to keep the queue moving.
            if (await addRequestedDevice.CommandOf(e) is { } command)
                await addNewComponent.Create(command, header).Start();
            else
                header.Complete();
        }));

        // The three remove commands of a POU, a task and a configurator device share one factory,
        // which gets only the component id and the reply header instead of the whole command.
        RegisterCommandHandler<RemovePouComponentCommand>(c => Run(header => removeComponent.Create(c.RemovingComponentUId, c.Header, header)));
        RegisterCommandHandler<RemoveTaskComponentCommand>(c => Run(header => removeComponent.Create(c.RemovingComponentUId, c.Header, header)));
        RegisterCommandHandler<RemoveConfiguratorDeviceCommand>(c => Run(header => removeComponent.Create(c.RemovingComponentUId, c.Header, header)));
        // A communication component has its own orchestrator and receives the whole command.
        RegisterCommandHandler<RemoveCommunicationComponentCommand>(c => Run(header => removeCommunicationComponent.Create(c, header)));
        // Removing a program link from a task is a queued job like the others.
        RegisterCommandHandler<RemoveProgramLinkFromTaskCommand>(c => Run(header => unlinkProgram.Create(c, header)));

        // Renaming, name syncing, file renaming, rollback and tag import are each a separate
        // queued job started the same way through Run.
        RegisterCommandHandler<RenameComponentCommand>(c => Run(header => renameComponent.Create(c, header)));
        RegisterCommandHandler<SyncComponentNameCommand>(c => Run(header => syncComponentName.Create(c, header)));
        RegisterCommandHandler<ChangeFileNameByComponentNameCommand>(c => Run(header => changeFileName.Create(c, header)));
        RegisterCommandHandler<RollbackComponentChangesCommand>(c => Run(header => rollbackComponentChanges.Create(c, header)));
        RegisterCommandHandler<ImportTagsCommand>(c => Run(header => importTags.Create(c, header)));

        // ProgramCount lets the check judge a link of several programs at once; its answer uses
        // the same response types as the can-add query.
        RegisterCommandHandler<CanLinkProgramsToTaskQuery>(q => dispatcher.Forward(async () =>
            await Answer(q.Header, await addingPossibility.CheckProgramLinking(q.TaskComponentUId, q.ProgramCount))));
        // The links themselves are added by a queued job once the check has answered.
        RegisterCommandHandler<AddProgramLinksToTaskCommand>(c => Run(header => linkPrograms.Create(c, header)));

        // The repository's stored project is turned into a tree by BusEvents.Tree and sent to the
        // query's own result channel, not published.
        RegisterCommandHandler<LoadProjectTreeQuery>(q => dispatcher.Forward(async () =>
            await q.Header.ResultChannel.Send(BusEvents.Tree(await projectRepository.Load()))));

        // These three commands skip the confirming dispatcher: they go straight to their agents
        // and so do not wait for queued jobs.
        RegisterCommandHandler<BuildProjectCommand>(buildProjectService.Send);
        RegisterCommandHandler<WriteProjectToDeviceCommand>(writeProjectToDeviceService.Send);
        RegisterCommandHandler<EnableOnlineModeCommand>(enableOnlineModeService.Send);

        // Plug-in events are copied field by field into domain messages, so the agents never see
        // PluginsBridge types.
        RegisterEventHandler<PluginEvents.ProgramsLinkedToTaskEvent>(e =>
            programsLinkedToTask.Send(new ProgramsLinkedToTask(e.TaskComponentUId, e.ProgramNames, e.ProgramExecutionOrder)));
        // An unlink carries a single program name, unlike the link event, which carries several
        // names with their execution order.
        RegisterEventHandler<PluginEvents.ProgramUnlinkedFromTaskEvent>(e =>
            programUnlinkedFromTask.Send(new ProgramUnlinkedFromTask(e.TaskComponentUId, e.ProgramName)));
        // The new order travels with the program name, so the agent can place that program in the
        // task's links.
        RegisterEventHandler<PluginEvents.ProgramLinkOrderChangedEvent>(e =>
            programLinkOrderChanged.Send(new ProgramLinkOrderChanged(e.TaskComponentUId, e.ProgramName, e.NewOrder)));
        // The sender's plug-in URN is kept with the renamed component's id and new name.
        RegisterEventHandler<PluginEvents.ComponentNameChangedEvent>(e =>
            componentNameChanged.Send(new ComponentNameChanged(e.SenderPluginUrn, e.Component.ComponentUId, e.Component.Name)));
        // The applied-settings event is passed on unchanged, without a domain message of its own.
        RegisterEventHandler<PluginEvents.ConnectionSettingsAppliedEvent>(startDevicePollingService.Send);
    }

    /// <summary>
    /// Exceptions that no handler catches end at the error agent.
    /// </summary>
    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);

    /// <summary>
    /// Queues a job; it starts when the jobs before it have completed their headers.
    /// </summary>
    private Task Run(Func<CompletionHeader, IOrchestrator> create) =>
        _dispatcher.Forward(header => create(header).Start());

    /// <summary>
    /// The answer of the can-add and can-link queries: the reason of a refusal, or yes.
    /// </summary>
    private static Task Answer<T>(ReturnAddressHeader<MessageBus.Message> header, Result<T> check) =>
        header.ResultChannel.Send(check.Match<MessageBus.Message>(_ => new CanAddComponentResponse(), error => new CanNotAddComponentResponse(error.Message)));
}
