/*
 * The sender of OnlineMode's EnableOnlineModeCommand: takes ProjectTree's EnableOnlineModeCommand
 * and asks OnlineMode to enable online mode for the open project's id and revision (the revision
 * the device must run); OnlineMode's reply goes straight to the sender's channel. With no open
 * project the sender gets a failure with the reason.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Properties;
using EnableOnlineModeCommand = ProjectTree.Messages.Commands.EnableOnlineModeCommand;
using OnlineModeEnableOnlineModeCommand = OnlineMode.Messages.Commands.EnableOnlineModeCommand;
using EnableOnlineModeResult = OnlineMode.Messages.CommandResults.EnableOnlineModeResult;
using ErrorData = OnlineMode.Messages.ErrorData;

namespace ProjectTree.Application.ApplicationLayer.OnlineMode;

internal sealed class EnableOnlineModeService : BaseAgent
{
    public EnableOnlineModeService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus) : base(errorHandler, logAgent)
    {
        RegisterHandler<EnableOnlineModeCommand>(async c =>
        {
            var project = await projectRepository.Load();
            if (!project.IsSome)
            {
                await c.Header.ResultChannel.Send(EnableOnlineModeResult.AsFailure(
                    new ErrorData(false, Resources.OnlineModeHeader, Resources.NoProjectOpened)));
                return;
            }

            var snapshot = project.Unwrap().Project;
            await messageBus.Send(new OnlineModeEnableOnlineModeCommand(c.Header, snapshot.ProjectUId, snapshot.Revision.ToString()));
        });
    }
}
