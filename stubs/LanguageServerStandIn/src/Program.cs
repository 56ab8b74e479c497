/*
 * Stand-in for the "castle" language server that LanguageServerProxy starts from
 * <app>/Compiler/bin/castle. It is not the real compiler: it speaks LSP JSON-RPC over stdio with
 * Content-Length frames and answers the methods the proxy sends (initialize, textDocument/*,
 * debug/*) from what it is given: the documents, the VAR blocks in them, and the breakpoints, batches
 * and sessions the proxy creates. "--version" prints a version and exits. It logs to stderr. It
 * exits when stdin ends or on "exit".
 */
namespace LanguageServerStandIn;

internal static class Program
{
    public const string Version = "1.0.0";

    private static int Main(string[] args)
    {
        if (args.Any(arg => arg.TrimStart('-', '/').Equals("version", StringComparison.OrdinalIgnoreCase)))
        {
            Console.Out.WriteLine(Version);
            return 0;
        }

        var log = new Log();
        log.Write($"castle stand-in {Version} started, pid {Environment.ProcessId}");

        var connection = new LspConnection(Console.OpenStandardInput(), Console.OpenStandardOutput(), log);
        var server = new LanguageServer(connection, log);

        while (true)
        {
            var message = connection.Read();
            if (message is null)
            {
                log.Write("stdin closed, exiting");
                return 0;
            }

            if (server.Handle(message) is { } exitCode)
            {
                log.Write($"exit requested, code {exitCode}");
                return exitCode;
            }
        }
    }
}
