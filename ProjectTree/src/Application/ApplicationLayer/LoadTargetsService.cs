/*
 * Loads the device target of a project: finds its package in the Targets folder, has
 * TargetSerializer read it, checks that it is the target the project names (its Metadata.Id) and
 * keeps it in the target repository for the add and link checks. A failure goes to the error
 * agent and then to LoadTarget's OnFailure.
 */
using AgentModel;
using FunctionalProgramming;
using AgentModel.Contract;
using ProjectTree.Application.Messages;
using ProjectTree.Properties;
using TargetParser;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class LoadTargetsService : BaseAgent
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IFindTargetsFilenamesService _findTargets;
    private readonly IAgent _targetSerializer;
    private readonly IRepositoryAgent<DeviceTarget> _targetRepository;

    public LoadTargetsService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IFindTargetsFilenamesService findTargets,
        [InjectAgent(InjectingAgentType.TargetSerializer)] IAgent targetSerializer,
        IRepositoryAgent<DeviceTarget> targetRepository) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _findTargets = findTargets;
        _targetSerializer = targetSerializer;
        _targetRepository = targetRepository;

        RegisterHandler<LoadTarget>(Handle);
    }

    private Task Handle(LoadTarget c)
    {
        var packageFileName = _findTargets.Find(c.TargetFileName);
        if (!packageFileName.IsSome)
            return Fail(c, string.Format(Resources.TargetPackageNotFound, c.TargetFileName));

        return _targetSerializer.Send(new ReadTargetPackage(packageFileName.Unwrap(), description => Loaded(c, description), c.OnFailure));
    }

    private async Task Loaded(LoadTarget c, DeviceTargetDescription description)
    {
        if (!string.IsNullOrEmpty(c.TargetUId) && !string.Equals(description.Metadata.Id, c.TargetUId, StringComparison.Ordinal))
        {
            await Fail(c, string.Format(Resources.TargetIdMismatch, description.PackageFileName, description.Metadata.Id, c.TargetUId));
            return;
        }

        var target = new DeviceTarget(description);
        await _targetRepository.Send(new StoreDeviceTarget(target));
        await c.OnSuccess(target);
    }

    private async Task Fail(LoadTarget c, string reason)
    {
        await _errorHandler.Send(new InvalidOperationException(reason));
        await c.OnFailure();
    }
}
