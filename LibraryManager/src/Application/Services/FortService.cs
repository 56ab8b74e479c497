/*
 * Talks to fort, the build system and package manager (<app>/Compiler/bin/fort.exe), about the
 * open project (the session's project folder): "fort list" gives the project's package metadata
 * as JSON, "fort attach NAME" and "fort detach NAME" change its libraries. Each call runs fort once
 * with "--project FOLDER"; a non-zero exit is a failure whose reason is fort's error output, and
 * every failure is also written to the log. Cancelling kills the running fort.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using AgentModel.Contract;
using LibraryManager.Application.Models;
using LibraryManager.Application.Models.Fort;

namespace LibraryManager.Application.Services;

internal sealed class FortService(ISessionContext sessionContext, IAgent<LogMessage> logAgent) : IFortService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Where the program keeps fort: Compiler/bin beside the program.
    /// </summary>
    public static string FortFileName => Path.Combine(AppContext.BaseDirectory, "Compiler", "bin", "fort.exe");

    public async Task<OperationResult<PackageMetadata>> GetProjectMetadataAsync(CancellationToken cancellationToken = default)
    {
        var (exitCode, output, error) = await RunAsync(["list"], cancellationToken);
        if (exitCode != 0)
            return OperationResult<PackageMetadata>.Failure(await Failed("list", error));

        try
        {
            return OperationResult<PackageMetadata>.Success(
                JsonSerializer.Deserialize<PackageMetadata>(output, JsonOptions) ?? new PackageMetadata());
        }
        catch (JsonException exception)
        {
            return OperationResult<PackageMetadata>.Failure(await Failed("list", exception.Message));
        }
    }

    public Task<OperationResult> AttachLibraryAsync(string libraryName, CancellationToken cancellationToken = default) =>
        Change("attach", libraryName, cancellationToken);

    public Task<OperationResult> DetachLibraryAsync(string libraryName, CancellationToken cancellationToken = default) =>
        Change("detach", libraryName, cancellationToken);

    private async Task<OperationResult> Change(string command, string libraryName, CancellationToken cancellationToken)
    {
        var (exitCode, _, error) = await RunAsync([command, libraryName], cancellationToken);
        return exitCode == 0
            ? OperationResult.Success()
            : OperationResult.Failure(await Failed($"{command} {libraryName}", error));
    }

    private async Task<string> Failed(string command, string reason)
    {
        var message = $"fort {command}: {reason.Trim()}";
        await logAgent.Send(new LogMessage("{0}", message));
        return message;
    }

    /// <summary>
    /// Runs fort with the arguments and the project folder; exit code -1 when there is no open
    /// project or fort cannot be started.
    /// </summary>
    private async Task<(int ExitCode, string Output, string Error)> RunAsync(string[] arguments, CancellationToken cancellationToken)
    {
        var projectPath = sessionContext.ProjectPath;
        if (string.IsNullOrEmpty(projectPath))
            return (-1, string.Empty, "no project is open");
        if (!File.Exists(FortFileName))
            return (-1, string.Empty, $"{FortFileName} not found");

        var startInfo = new ProcessStartInfo(FortFileName)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
            WorkingDirectory = projectPath
        };
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        startInfo.ArgumentList.Add("--project");
        startInfo.ArgumentList.Add(projectPath);

        using var process = new Process { StartInfo = startInfo };
        try
        {
            process.Start();
        }
        catch (Exception exception)
        {
            return (-1, string.Empty, exception.Message);
        }

        var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var error = process.StandardError.ReadToEndAsync(cancellationToken);
        try
        {
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw;
        }

        return (process.ExitCode, await output, await error);
    }
}
