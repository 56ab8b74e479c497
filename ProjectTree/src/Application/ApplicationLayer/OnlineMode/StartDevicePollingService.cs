/*
 * The sender of DeviceCommunication's StartDevicePollingCommand: when a connection-settings plug-in
 * has applied its settings (PluginsBridge ConnectionSettingsAppliedEvent, after Device > Connect),
 * device polling starts with those settings and the open project's target id, target version and
 * modification, which the device must match. With no open project the reason goes to the error
 * agent.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Properties;
using ConnectionSettingsAppliedEvent = PluginsBridge.Messages.Events.ConnectionSettingsAppliedEvent;
using StartDevicePollingCommand = DeviceCommunication.Messages.Commands.StartDevicePollingCommand;

namespace ProjectTree.Application.ApplicationLayer.OnlineMode;

internal sealed class StartDevicePollingService : BaseAgent
{
    public StartDevicePollingService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus) : base(errorHandler, logAgent)
    {
        RegisterHandler<ConnectionSettingsAppliedEvent>(async e =>
        {
            var project = await projectRepository.Load();
            if (!project.IsSome)
            {
                await errorHandler.Send(new InvalidOperationException(Resources.NoProjectOpened));
                return;
            }

            var snapshot = project.Unwrap().Project;
            await messageBus.Send(new StartDevicePollingCommand
            {
                Login = e.Login,
                Password = e.Password,
                IpAddress = e.IpAddress,
                Port = e.Port,
                TargetId = snapshot.Target.UId,
                TargetVersion = snapshot.Target.Version,
                Modification = snapshot.Modification
            });
        });
    }
}
