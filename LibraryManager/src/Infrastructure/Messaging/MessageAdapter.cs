/*
 * The library manager's side of the bus (022). InitCommand: it asks ProjectTree which project is
 * open (LoadProjectTreeQuery), makes that project's folder the session's project, loads the
 * project's library state (publishing AttachedLibrariesLoadingCompletedEvent, or the failure event
 * through the library service) and then answers InitResult. ResetCommand: it forgets the project
 * and answers ResetResult. Handler errors go to the error agent.
 */
using AgentModel.Contract;
using LibraryManager.Application.Services;
using LibraryManager.Messages.CommandResults;
using LibraryManager.Messages.Commands;
using LibraryManager.Messages.Events;
using MessageBus;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;

namespace LibraryManager.Infrastructure.Messaging;

internal sealed class MessageAdapter : MessageEndPoint
{
    private readonly ISessionContext _sessionContext;
    private readonly ILibraryManagerService _libraryManagerService;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IReturnAddress _returnAddress = new ReturnAddress(nameof(LibraryManager));

    public MessageAdapter(ISessionContext sessionContext, ILibraryManagerService libraryManagerService,
        IMessageBus messageBus, IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    {
        _sessionContext = sessionContext;
        _libraryManagerService = libraryManagerService;
        _messageBus = messageBus;
        _errorHandler = errorHandler;
        _logAgent = logAgent;

        RegisterCommandHandler<InitCommand>(Handle);
        RegisterCommandHandler<ResetCommand>(Handle);
    }

    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);

    /// <summary>
    /// Returns once the query is sent: ProjectTree answers after the job that announced the
    /// project, which may be the one waiting for this handler.
    /// </summary>
    private Task Handle(InitCommand command) =>
        _messageBus.Send(new LoadProjectTreeQuery(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<ProjectTreeResponse>(response => Init(response, command)))));

    private async Task Init(ProjectTreeResponse response, InitCommand command)
    {
        try
        {
            if (response.IsEmpty || string.IsNullOrEmpty(response.ProjectFileName))
            {
                _sessionContext.Reset();
                await _logAgent.Send(new LogMessage("Library manager: no project is open."));
                return;
            }

            _sessionContext.SetProject(Path.GetDirectoryName(Path.GetFullPath(response.ProjectFileName)) ?? string.Empty);
            if ((await _libraryManagerService.LoadLibraryStateAsync()).IsSuccess)
                await _messageBus.Send(new AttachedLibrariesLoadingCompletedEvent());
        }
        catch (Exception exception)
        {
            await _errorHandler.Send(exception);
        }
        finally
        {
            await command.Header.ResultChannel.Send(new InitResult());
        }
    }

    private Task Handle(ResetCommand command)
    {
        _sessionContext.Reset();
        return command.Header.ResultChannel.Send(new ResetResult());
    }
}
