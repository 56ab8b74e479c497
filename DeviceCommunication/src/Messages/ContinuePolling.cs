/*
 * Message holding the poll callback to run next, which takes a device address, an agent, a uint
 * and a token, together with the ProcessId it belongs to.
 */
using AgentModel.Contract;

namespace DeviceCommunication.Messages
{
    internal sealed class ContinuePolling
    {
        internal Func<DeviceAddress, IAgent, uint, CancellationToken, Task> Poll { get; }
        public uint ProcessId { get; }

        internal ContinuePolling(Func<DeviceAddress, IAgent, uint, CancellationToken, Task> poll, uint processId)
        {
            Poll = poll;
            ProcessId = processId;
        }
    }
}
