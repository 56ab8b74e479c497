/*
 * A log entry sent to the log agent: a template with holes ("{0}" or "{Name}") filled in order by
 * the arguments, as message templates of the logging libraries are. LogError carries an exception.
 */
using System.Text.RegularExpressions;

namespace AgentModel.Contract;

public class LogMessage(string messageTemplate, params object[] args)
{
    private static readonly Regex Hole = new(@"\{[^{}]+\}", RegexOptions.Compiled);

    public string MessageTemplate { get; } = messageTemplate;

    public object[] Args { get; } = args ?? [];

    public DateTime Time { get; } = DateTime.Now;

    public override string ToString()
    {
        var index = 0;
        return Hole.Replace(MessageTemplate, match => index < Args.Length ? Convert.ToString(Args[index++]) ?? string.Empty : match.Value);
    }
}

public class LogError(Exception exception) : LogMessage("{0}", exception)
{
    public Exception Exception { get; } = exception;
}
