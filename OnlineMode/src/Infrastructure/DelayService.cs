/*
 * Wraps Task.Delay behind a service so callers such as the polling dispatcher wait through a
 * replaceable dependency.
 */
using OnlineMode.Application;

namespace OnlineMode.Infrastructure;

internal sealed class DelayService : IDelayService
{
    public Task Delay(int ms, CancellationToken token = default) => Task.Delay(ms, token);
}
