/*
 * Contract for disconnecting a device, given the online-mode flag and the sending agent.
 */
using System.Threading.Tasks;
using AgentModel.Contract;

namespace Application;

public interface IDisconnectDeviceService
{
    Task Disconnect(bool isOnlineModeEnabled, IAgent sender);
}
