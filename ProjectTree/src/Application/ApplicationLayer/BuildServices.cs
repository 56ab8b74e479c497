/*
 * The agents that take the build and write-to-device commands of the main window's Project menu
 * (ProjectTree's BuildProjectCommand and WriteProjectToDeviceCommand, sent after the project was
 * saved).
 *
 * Build: the open project's components become the source generator's tree, 006 SourceGenerator
 * writes the sources for the project's device target into <project folder>/output/sources, and
 * `fort build` (FortProxy) turns them and the programs' source files into the files of the device
 * application in <project folder>/output/bin. Both folders are emptied first. Each step and its
 * outcome is written to the log, which the Output tool shows; a failed step ends the build.
 *
 * Write: the project is built as above, then DeviceCommunication's WriteProjectToDeviceCommand
 * takes the built files (their plain names and contents) to the device; its reply is logged.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Commands;
using ProjectTree.Properties;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;
using DeviceWriteProjectToDeviceCommand = DeviceCommunication.Messages.Commands.WriteProjectToDeviceCommand;
using DeviceWriteProjectToDeviceResult = DeviceCommunication.Messages.CommandResults.WriteProjectToDeviceResult;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// Takes two build requests. BuildProjectCommand from the bus runs Build and drops the result, so
/// the log is its only outcome. The internal BuildProject message runs the same build and reports
/// back through its callbacks.
/// </summary>
internal sealed class BuildProjectService : BaseAgent
{
    /// <summary>
    /// The build's folder beside the project file, and its two parts.
    /// </summary>
    public const string OutputFolderName = "output";
    /// <summary>
    /// Both folders sit under OutputFolderName. Build empties both before every run.
    /// </summary>
    public const string SourcesFolderName = "sources";
    public const string BinFolderName = "bin";

    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IRepositoryAgent<DeviceTarget> _targetRepository;
    private readonly IAgent<IFortProxyMessage> _fortProxy;

    public BuildProjectService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IRepositoryAgent<DeviceTarget> targetRepository,
        IAgent<IFortProxyMessage> fortProxy) : base(errorHandler, logAgent)
    {
        _logAgent = logAgent;
        _projectRepository = projectRepository;
        _targetRepository = targetRepository;
        _fortProxy = fortProxy;

        // The returned BuildOutput is ignored here. Success and failure show only in the log lines
        // that Build writes.
        RegisterHandler<BuildProjectCommand>(_ => Build());
        RegisterHandler<BuildProject>(async c =>
        {
            var output = await Build();
            // Exactly one callback runs: OnFailed when Build returned null, otherwise OnBuilt with
            // the folder and file names.
            await (output is null ? c.OnFailed() : c.OnBuilt(output));
        });
    }

    /// <summary>
    /// Builds the open project; null when it was not built (the reason is logged).
    /// </summary>
    private async Task<BuildOutput?> Build()
    {
        var open = await _projectRepository.Load();
        // With no open project nothing on disk is touched. The only trace is the log line.
        if (!open.IsSome)
        {
            await Log(Resources.NoProjectOpened);
            return null;
        }

        var project = open.Unwrap();
        var snapshot = project.Project;
        // The project's file name without its extension, e.g. "Plant.proj" gives "Plant". It names
        // the build in every log line and is passed to both the generator and fort.
        var name = Path.GetFileNameWithoutExtension(project.FileName);
        var target = await _targetRepository.Load();
        if (!target.IsSome)
        {
            await Log(Resources.TargetNotLoaded);
            await Log(string.Format(Resources.BuildFailed, name));
            return null;
        }

        await Log(string.Format(Resources.BuildStarted, name, snapshot.Revision, target.Unwrap().UniqueId));
        var output = Path.Combine(project.Folder, OutputFolderName);
        var sources = Path.Combine(output, SourcesFolderName);
        var bin = Path.Combine(output, BinFolderName);

        // && short-circuits, so RunFort runs only after GenerateSources returned true. A
        // generation failure never reaches fort.
        var built = await GenerateSources(snapshot, name, target.Unwrap(), sources, bin)
                    && await RunFort(project, name, target.Unwrap(), sources, bin);
        if (!built)
        {
            await Log(string.Format(Resources.BuildFailed, name));
            return null;
        }

        // Directory.GetFiles lists only the top level of bin. Path.GetFileName keeps the plain
        // names, and OfType drops the nulls its signature allows. Ordinal order puts "B.bin"
        // before "a.bin", and this order is also the order in which the files are later read and
        // sent.
        var files = Directory.GetFiles(bin).Select(Path.GetFileName).OfType<string>().Order(StringComparer.Ordinal).ToImmutableArray();
        await Log(string.Format(Resources.BuildSucceeded, bin, string.Join(", ", files)));
        return new BuildOutput(bin, files);
    }

    private async Task<bool> GenerateSources(ProjectSnapshot snapshot, string name, DeviceTarget target, string sources, string bin)
    {
        await Log(string.Format(Resources.BuildGeneratingSources, sources));
        try
        {
            // Both folders are emptied before generating, so stale files from an earlier build
            // can't be listed or written to the device. This sits inside the try, so a folder that
            // can't be deleted is logged as a generation failure.
            Empty(sources);
            Empty(bin);
            // Task.Run moves the synchronous generator off the agent. Its exceptions still surface
            // through the await into the catch below. count is the number the generator returns,
            // shown in the log.
            var count = await Task.Run(() => ProjectSources.Generate(snapshot, name, target, sources, _logAgent));
            await Log(string.Format(Resources.BuildSourcesGenerated, count));
            return true;
        }
        catch (Exception ex)
        {
            await Log(string.Format(Resources.BuildSourceGenerationFailed, ex.Message));
            return false;
        }
    }

    private async Task<bool> RunFort(OpenProject project, string name, DeviceTarget target, string sources, string bin)
    {
        await Log(string.Format(Resources.BuildRunningFort, bin));
        // The source files of all POU components, as full paths, go to fort beside the generated
        // sources.
        var pouFileNames = project.Project.Components
            .Where(c => c.Kind.IsPou())
            .SelectMany(c => c.FileNames)
            .Select(project.FullPath)
            .ToImmutableArray();

        // Turns the proxy's two callbacks into one awaitable result: the exit code, or null when
        // fort did not run. RunContinuationsAsynchronously keeps the rest of RunFort from running
        // inline inside the proxy's callback. TrySetResult ignores any second call.
        var finished = new TaskCompletionSource<int?>(TaskCreationOptions.RunContinuationsAsynchronously);
        await _fortProxy.Send(new RunFortBuild(
            project.Folder, sources, bin, pouFileNames,
            project.Project.ProjectUId.ToString(), project.Project.Revision.ToString(), name, target.UniqueId,
            exitCode =>
            {
                finished.TrySetResult(exitCode);
                return Task.CompletedTask;
            },
            async ex =>
            {
                // The reason is logged here, so the null result below adds no second line.
                await Log(string.Format(Resources.BuildFortNotRun, ex.Message));
                finished.TrySetResult(null);
            }));

        var result = await finished.Task;
        // Only exit code 0 counts as built. An exit code of 2 logs BuildFortFailed with 2 and
        // returns false. null returns false without another line.
        if (result is 0)
            return true;
        if (result is { } exitCode)
            await Log(string.Format(Resources.BuildFortFailed, exitCode));
        return false;
    }

    /// <summary>
    /// Deletes the folder with all its contents, then creates it again. CreateDirectory also
    /// creates a missing parent such as the output folder.
    /// </summary>
    private static void Empty(string folder)
    {
        if (Directory.Exists(folder))
            Directory.Delete(folder, recursive: true);
        Directory.CreateDirectory(folder);
    }

    private Task Log(string text) => _logAgent.Send(new LogMessage("{0}", text));
}

/// <summary>
/// Builds through BuildProjectService's BuildProject message, waits for its answer, then sends the
/// built files to DeviceCommunication.
/// </summary>
internal sealed class WriteProjectToDeviceService : BaseAgent
{
    public WriteProjectToDeviceService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        [InjectAgent(InjectingAgentType.BuildProjectService)] IAgent buildProjectService,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        IReturnAddress returnAddress) : base(errorHandler, logAgent)
    {
        Task Log(string text) => logAgent.Send(new LogMessage("{0}", text));

        RegisterHandler<WriteProjectToDeviceCommand>(async _ =>
        {
            // Completed by whichever BuildProject callback runs first. null stands for a failed
            // build.
            var built = new TaskCompletionSource<BuildOutput?>(TaskCreationOptions.RunContinuationsAsynchronously);
            await buildProjectService.Send(new BuildProject(
                output =>
                {
                    built.TrySetResult(output);
                    return Task.CompletedTask;
                },
                () =>
                {
                    built.TrySetResult(null);
                    return Task.CompletedTask;
                }));

            // The build's own reasons are already logged. This adds one line, and nothing is sent
            // to the device.
            if (await built.Task is not { } output)
            {
                await Log(Resources.WriteNotBuilt);
                return;
            }

            // Used only in the log lines. It is empty when no project is open at this moment.
            var name = (await projectRepository.Load()).Map(p => Path.GetFileNameWithoutExtension(p.FileName)).GetOrElse(string.Empty);
            var files = new List<ReadOnlyMemory<byte>>();
            // The files are read in the order of output.FileNames, so files[i] holds the contents
            // of FileNames[i]. The device command takes both lists paired by index.
            foreach (var fileName in output.FileNames)
                files.Add(await File.ReadAllBytesAsync(output.FullPath(fileName)));

            await Log(string.Format(Resources.WriteStarted, name, string.Join(", ", output.FileNames)));
            // The reply channel takes a single message. Handle logs WriteSucceeded or WriteFailed
            // with the exception's message.
            var header = returnAddress.CreateHeader(returnAddress.CreateSingleMessageChannel<DeviceWriteProjectToDeviceResult>(result =>
                result.Handle(
                    () => Log(string.Format(Resources.WriteSucceeded, name)),
                    ex => Log(string.Format(Resources.WriteFailed, name, ex.Message)))));
            // The handler returns once the command is sent. The device's reply is logged later,
            // when it reaches the channel above.
            await messageBus.Send(new DeviceWriteProjectToDeviceCommand(header, [.. files], output.FileNames));
        });
    }
}
