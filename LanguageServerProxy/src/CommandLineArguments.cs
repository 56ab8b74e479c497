/*
 * Parses the proxy's start-up arguments once, in the constructor, and exposes a flag for protocol
 * message logging and an optional log setting.
 */
using System;
using System.Linq;
using FunctionalProgramming;

namespace LanguageServerProxy
{
    sealed class CommandLineArguments
    {
        private const string CastleLogArgumentName = "CASTLE_LOG";

        public CommandLineArguments(string[] args)
        {
            // A null array becomes an empty one, so the flag is false and no setting is found.
            var commandLineArguments = (args?.Select(item => item.TrimStart('/', '-')).ToArray() ?? []);
            string[] rawArguments = args ?? [];
            IsWithLspLog = commandLineArguments.Any(item => string.Equals(item, "lspLog", StringComparison.InvariantCultureIgnoreCase));
            // The inline form wins. Otherwise each argument is paired with the one after it, so
            // "CASTLE_LOG x" gives x. A trailing CASTLE_LOG yields the default pair and so null.
            var castleLogValue =
                commandLineArguments.FirstOrDefault(arg => arg.StartsWith("CASTLE_LOG=", StringComparison.OrdinalIgnoreCase))
                ?[(CastleLogArgumentName.Length + 1)..]
                ?? commandLineArguments
                    .Zip(rawArguments.Skip(1), (current, next) => (current, next))
                    .FirstOrDefault(p => string.Equals(p.current, CastleLogArgumentName, StringComparison.OrdinalIgnoreCase))
                    .next;
            CastleLog = castleLogValue.AsOption().Map(castleLogValue => castleLogValue.Trim('"', '\''));
        }
        internal bool IsWithLspLog { get; }
        internal FunctionalProgramming.Option<string> CastleLog { get; }
    }
}
