/*
 * Starts the language server: <app>/Compiler/bin/castle.exe, or the apphost "castle" without
 * extension where no .exe is present (Linux, macOS), with redirected standard streams. stdin is
 * written as UTF-8 without a byte order mark, so that Content-Length counts the bytes the server
 * reads. The proxy's start-up flags come from the program's command line; a CASTLE_LOG value is
 * handed to the server in its environment. Returns the LanguageServerProcess that already listens
 * to the server's output for the given client. A core service, so the main kernel can build the
 * proxy that needs it.
 */
using System.Diagnostics;
using System.Text;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using MicroKernel;

namespace LanguageServerProxy;

[CoreService]
internal sealed class LanguageServerProcessRunner(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    : IRunLanguageServerProcess
{
    private const string ServerName = "castle";
    private const string CastleLogVariable = "CASTLE_LOG";
    private const int MaxMessageLength = 8 * 1024 * 1024;
    private const int BuffersPerLength = 4;
    private const int BufferLengthStep = 16 * 1024;

    ILanguageServerProcess IRunLanguageServerProcess.Run(IAgent<ILanguageServerMessage> client)
    {
        var arguments = new CommandLineArguments(Environment.GetCommandLineArgs());
        var executable = ServerExecutablePath();
        var startInfo = new ProcessStartInfo(executable)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardErrorEncoding = Encoding.UTF8,
            WorkingDirectory = Path.GetDirectoryName(executable)!
        };
        arguments.CastleLog.Tap(value => startInfo.Environment[CastleLogVariable] = value);

        var process = Process.Start(startInfo) ?? throw new InvalidOperationException(executable);
        var languageServerProcess = new LanguageServerProcess(process, errorHandler, logAgent, arguments,
            new ArrayPoolAgent<byte>(MaxMessageLength, BuffersPerLength, BufferLengthStep, logAgent));
        // Standard error is read only after LanguageServerProcess has subscribed to its lines.
        process.BeginErrorReadLine();
        languageServerProcess.BeginListenOutput(client);
        return languageServerProcess;
    }

    private static string ServerExecutablePath()
    {
        var directory = Path.Combine(AppContext.BaseDirectory, "Compiler", "bin");
        var withExtension = Path.Combine(directory, ServerName + ".exe");
        return File.Exists(withExtension) ? withExtension : Path.Combine(directory, ServerName);
    }
}
