/*
 * The clock of the proxy's two time-to-live managers: AgentModel's TimeProvider ticking every
 * 500 ms, with Now in milliseconds since system start (the unit of the deadlines the proxy sets).
 * A core service, because nothing else in the main kernel binds ITimeProvider; the proxy disposes
 * it when it stops.
 */
using AgentModel;
using MicroKernel;

namespace LanguageServerProxy;

[CoreService]
internal sealed class LanguageServerTimeProvider : ITimeProvider, IDisposable
{
    private const int TickMilliseconds = 500;

    private readonly AgentModel.TimeProvider _timeProvider = new(TickMilliseconds);

    public long Now => _timeProvider.Now;

    public void StartTimer(Action callback) => _timeProvider.StartTimer(callback);

    public void Dispose() => _timeProvider.Dispose();
}
