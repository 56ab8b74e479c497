/*
 * The agents that take the build and write-to-device commands of the main window's Project menu
 * (ProjectTree's BuildProjectCommand and WriteProjectToDeviceCommand, sent after the project was
 * saved). The build job (A13: sources from 006 SourceGenerator, compiled through FortProxy) and
 * the write job (A14: the built files sent as DeviceCommunication's WriteProjectToDeviceCommand)
 * fill in their handlers; until then a command is taken and nothing is built or written.
 */
using AgentModel;
using AgentModel.Contract;
using ProjectTree.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class BuildProjectService : BaseAgent
{
    public BuildProjectService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        RegisterHandler<BuildProjectCommand>(_ => Task.CompletedTask);
    }
}

internal sealed class WriteProjectToDeviceService : BaseAgent
{
    public WriteProjectToDeviceService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        RegisterHandler<WriteProjectToDeviceCommand>(_ => Task.CompletedTask);
    }
}
