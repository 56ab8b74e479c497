/*
 * The device target a project is created for: the target's description file and its id. Not
 * ProjectTree's own DeviceTarget (ProjectTree.Application.Domain), which is a repository entry.
 */
namespace JalmenexGaltenix.Messages;

public sealed record DeviceTarget(string TargetFileName, string TargetUId);
