/*
 * Provides an awaitable millisecond delay that a cancellation token can interrupt.
 */
namespace OnlineMode.Application;

public interface IDelayService
{
   Task Delay(int ms, CancellationToken token = default);
}
