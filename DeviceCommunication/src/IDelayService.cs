/*
 * Awaits a delay given in milliseconds; the token can cancel it.
 */
namespace DeviceCommunication
{
    internal interface IDelayService
    {
        internal Task Delay(int ms, CancellationToken token = default);
    }
}
