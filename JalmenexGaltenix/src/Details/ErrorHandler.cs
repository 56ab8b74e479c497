/*
 * The program's error agent: every exception a handler, saga or endpoint reports ends here. It
 * writes the exception to the log (so it shows in the Output tool and on the console) and never
 * throws itself; a failure while logging goes to standard error.
 */
using AgentModel;
using AgentModel.Contract;

namespace JalmenexGaltenix.Infrastructure.Details;

public sealed class ErrorHandler : IAgent<Exception>
{
    private readonly IAgent<Exception> _self;

    public ErrorHandler(IAgent<LogMessage> logger)
    {
        _self = Agent.Start<Exception>(
            Agent.NameFromType(this),
            exception => logger.Send(new LogError(exception)),
            exception =>
            {
                Console.Error.WriteLine(exception);
                return Task.CompletedTask;
            });
    }

    public string Name => _self.Name;

    public Task Send(Exception message) => _self.Send(message);

    public StopWaiting Stop() => _self.Stop();
}
