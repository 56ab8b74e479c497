/*
 * The messages of the device-target side. LoadTarget (to LoadTargetsService) finds the package of
 * the project's target, reads it, checks its id and stores it; ReadTargetPackage (to
 * TargetSerializer) reads one package; StoreDeviceTarget and ResetDeviceTarget (sent) and
 * LoadDeviceTarget (asked, Option of the target) are the repository's.
 */
using AgentModel;
using TargetParser;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.Messages;

public sealed class LoadTarget(string targetFileName, string targetUId, Func<DeviceTarget, Task> onSuccess, Func<Task> onFailure)
    : Command<DeviceTarget>(onSuccess, onFailure)
{
    public string TargetFileName { get; } = targetFileName;
    public string TargetUId { get; } = targetUId;
}

public sealed class ReadTargetPackage(string packageFileName, Func<DeviceTargetDescription, Task> onSuccess, Func<Task> onFailure)
    : Command<DeviceTargetDescription>(onSuccess, onFailure)
{
    public string PackageFileName { get; } = packageFileName;
}

public sealed record StoreDeviceTarget(DeviceTarget Target);

public sealed record LoadDeviceTarget;

public sealed record ResetDeviceTarget;
