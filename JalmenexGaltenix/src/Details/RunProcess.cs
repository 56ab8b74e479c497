/*
 * Runs a program and returns what it wrote to standard output (IRunProcess). The run fails when the
 * program cannot be started, does not end within the timeout (it is then killed) or ends with a
 * non-zero exit code.
 */
using System.Diagnostics;
using Application;
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Details;

public sealed class RunProcess : IRunProcess
{
    public async Task<Result<string>> RunWithStdOut(string applicationFileName, string arguments, int timeout = 5000)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(applicationFileName, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }) ?? throw new InvalidOperationException($"{applicationFileName} did not start.");

            var output = process.StandardOutput.ReadToEndAsync();
            _ = process.StandardError.ReadToEndAsync();

            using var cancellation = new CancellationTokenSource(timeout);
            try
            {
                await process.WaitForExitAsync(cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                process.Kill(entireProcessTree: true);
                return Prelude.Failure<string>(new TimeoutException($"{applicationFileName} {arguments} did not end within {timeout} ms."));
            }

            return process.ExitCode == 0
                ? Prelude.Ok((await output).Trim())
                : Prelude.Failure<string>(new InvalidOperationException($"{applicationFileName} {arguments} ended with exit code {process.ExitCode}."));
        }
        catch (Exception exception)
        {
            return Prelude.Failure<string>(exception);
        }
    }
}
