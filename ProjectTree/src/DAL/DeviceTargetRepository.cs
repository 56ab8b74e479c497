/*
 * Holds the device target of the open project, read from its package by LoadTargetsService.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Messages;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.DAL;

internal sealed class DeviceTargetRepository : RepositoryAgent<DeviceTarget, string>
{
    /// <summary>
    /// None until a StoreDeviceTarget arrives and again after ResetDeviceTarget, so a
    /// LoadDeviceTarget asker must handle the no-target case.
    /// </summary>
    private Option<DeviceTarget> _target;

    public DeviceTargetRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        // Each StoreDeviceTarget replaces whatever target is held, so the last one stored wins.
        RegisterHandler<StoreDeviceTarget>(c => _target = c.Target);
        RegisterHandler<ResetDeviceTarget>(_ => _target = Prelude.None);
        RegisterAskHandler<LoadDeviceTarget, Option<DeviceTarget>>(_ => _target);
    }
}
