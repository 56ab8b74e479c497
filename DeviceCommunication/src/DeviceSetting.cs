/*
 * Holds one device's login credentials, its address, and the target identity it is expected to
 * report.
 */
namespace DeviceCommunication;

internal class DeviceSetting
{
    public string User { get; }
    public string Password { get; }
    public string IpAddress { get; }
    public string Port { get; }
    public string TargetId { get; }
    public string TargetVersion { get; }
    public string Modification { get; }

    public DeviceSetting(
        string user,
        string password,
        string ipAddress,
        string port,
        string targetId,
        string targetVersion,
        string modification
    )
    {
        User = user;
        Password = password;
        IpAddress = ipAddress;
        Port = port;
        TargetId = targetId;
        TargetVersion = targetVersion;
        Modification = modification;
    }

    /// <summary>
    /// Returns true when user, password, IP or port is null, empty or whitespace. Target id,
    /// version and modification are never checked, so they may be blank.
    /// </summary>
    internal bool IsNotAllSet() => 
        string.IsNullOrWhiteSpace(User) ||
        string.IsNullOrWhiteSpace(Password) ||
        string.IsNullOrWhiteSpace(IpAddress) ||
        string.IsNullOrWhiteSpace(Port);
}
