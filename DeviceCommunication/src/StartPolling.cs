/*
 * Bundles everything needed to start polling one device: its address, its expected identity, its
 * credentials, the requesting agent, a failure callback, a process id and a cancellation token.
 */
namespace DeviceCommunication;

using System.Threading;
using AgentModel.Contract;

/// <summary>
/// Being a ref struct, it cannot be boxed, stored in a class field, or held across an await. Its
/// values must be copied out before any asynchronous work.
/// </summary>
internal readonly ref struct StartPolling
{
    public DeviceAddress Address { get; }
    public DeviceInformation DeviceInformation { get; }
    public string Login { get; }
    public string Password { get; }
    internal IAgent Sender { get; }
    public CancellationToken Token { get; }
    public Func<DeviceInfo, Task> OnPollingFailure { get; }
    public uint ProcessId { get; }

    /// <summary>
    /// When the token is omitted, it defaults to a token that never cancels.
    /// </summary>
    internal StartPolling(
        DeviceAddress address,
        DeviceInformation deviceInformation,
        IAgent sender,
        string login,
        string password,
        Func<DeviceInfo, Task> onPollingFailure,
        uint processId,
        CancellationToken token = default
    )
    {
        Sender = sender;
        Login = login;
        Password = password;
        OnPollingFailure = onPollingFailure;
        ProcessId = processId;
        DeviceInformation = deviceInformation;
        Address = address;
        Token = token;
    }
}
