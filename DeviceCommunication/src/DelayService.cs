/*
 * Wraps Task.Delay behind IDelayService, so callers wait through an interface.
 */
namespace DeviceCommunication;

using System.Threading;

internal sealed class DelayService : IDelayService
{
    public Task Delay(int ms, CancellationToken token = default) => Task.Delay(ms, token);
}
