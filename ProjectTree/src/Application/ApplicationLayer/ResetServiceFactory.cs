/*
 * The job of ResetCommand: closes the open project (the project and target repositories are
 * emptied) and replies ResetResult.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// This factory builds the job of a ResetCommand.
/// </summary>
public interface IResetServiceFactory
{
    IOrchestrator Create(ResetCommand command, CompletionHeader header);
}

internal sealed class ResetServiceFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IRepositoryAgent<DeviceTarget> targetRepository,
    IMessageBus messageBus) : IResetServiceFactory
{
    /// <summary>
    /// Each command gets a new ResetService. The factory also passes it the target repository,
    /// which ProjectOrchestrator itself does not hold.
    /// </summary>
    public IOrchestrator Create(ResetCommand command, CompletionHeader header) =>
        new ResetService(errorHandler, logAgent, projectRepository, targetRepository, messageBus, command, header);
}

/// <summary>
/// ResetService has no pivot and no check. It has one repeatable step, and the reply is sent when
/// the saga completes or fails.
/// </summary>
internal sealed class ResetService : ProjectOrchestrator
{
    private readonly IRepositoryAgent<DeviceTarget> _targetRepository;
    private readonly ResetCommand _command;

    public ResetService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IRepositoryAgent<DeviceTarget> targetRepository,
        IMessageBus messageBus,
        ResetCommand command,
        CompletionHeader header) : base(errorHandler, logAgent, projectRepository, messageBus, header)
    {
        _targetRepository = targetRepository;
        _command = command;

        // This repeatable step is the whole job, so nothing precedes the reset.
        AddRepeatableStep(nameof(ResetRepositories), ResetRepositories);
    }

    /// <summary>
    /// The target is reset before the project, and ContinueSaga runs only after both awaits return.
    /// </summary>
    private async Task ResetRepositories()
    {
        // ResetDeviceTarget carries no completion callback. This await covers only the Send,
        // whereas ProjectRepository.Reset waits for its callback.
        await _targetRepository.Send(new ResetDeviceTarget());
        await ProjectRepository.Reset();
        await ContinueSaga();
    }

    /// <summary>
    /// ResetResult carries isFailure, so a failed reset is reported to the caller.
    /// </summary>
    protected override Task Reply(bool isFailure) => _command.Header.ResultChannel.Send(new ResetResult(isFailure));
}
