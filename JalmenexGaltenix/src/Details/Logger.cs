/*
 * The program's log agent: takes LogMessage and LogError entries (Send, or Post without waiting,
 * as the plug-in loader does), formats each as "time text" (an error with its exception) and
 * writes it to the Output tool and to the console, one entry at a time.
 */
using AgentModel;
using AgentModel.Contract;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Infrastructure.Details;

public sealed class Logger : IAgent<LogMessage>, ISyncAgent<LogMessage>
{
    private readonly SimpleAgent<LogMessage> _self;
    private readonly OutputPresenter _output;

    public Logger(OutputPresenter output)
    {
        _output = output;
        _self = (SimpleAgent<LogMessage>)Agent.Start<LogMessage>(
            Agent.NameFromType(this),
            Write,
            exception =>
            {
                Console.Error.WriteLine(exception);
                return Task.CompletedTask;
            });
    }

    public string Name => _self.Name;

    public Task Send(LogMessage message) => _self.Send(message);

    public void Post(LogMessage message) => _self.Post(message);

    public StopWaiting Stop() => _self.Stop();

    private Task Write(LogMessage message)
    {
        var text = message is LogError error
            ? $"{message.Time:HH:mm:ss} {error.Exception.GetType().Name}: {error.Exception.Message}"
            : $"{message.Time:HH:mm:ss} {message}";

        Console.WriteLine(message is LogError logError ? $"{text}{Environment.NewLine}{logError.Exception}" : text);
        return _output.Send(new OutputPresenter.WriteLine(text));
    }
}
