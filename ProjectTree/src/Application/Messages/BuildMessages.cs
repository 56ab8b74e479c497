/*
 * The messages of the build job. BuildProject (to BuildProjectService) builds the open project as
 * BuildProjectCommand does and hands the built files to OnBuilt, or calls OnFailed when the build
 * failed (the reason is in the log); the write-to-device job sends it. RunFortBuild (to FortProxy)
 * runs `fort build` on the generated sources and the program files and hands fort's exit code to
 * OnFinished, or the reason fort could not be run to OnFailed.
 */
using System.Collections.Immutable;

namespace ProjectTree.Application.Messages;

public sealed record BuildProject(Func<BuildOutput, Task> OnBuilt, Func<Task> OnFailed);

/// <summary>
/// What a build made: the folder of the built files and their names in it (plain file names,
/// in order), the files an application on the device needs.
/// </summary>
public sealed record BuildOutput(string Folder, ImmutableArray<string> FileNames)
{
    public string FullPath(string fileName) => Path.Combine(Folder, fileName);
}

/// <summary>
/// `fort build --sources SourcesFolder --output OutputFolder --project-id .. --revision ..
/// --name .. --target .. PouFileNames...`, run in WorkingFolder (the project's folder).
/// </summary>
public sealed record RunFortBuild(
    string WorkingFolder,
    string SourcesFolder,
    string OutputFolder,
    ImmutableArray<string> PouFileNames,
    string ProjectUId,
    string ProjectRevision,
    string ProjectName,
    string TargetId,
    Func<int, Task> OnFinished,
    Func<Exception, Task> OnFailed) : IFortProxyMessage;
