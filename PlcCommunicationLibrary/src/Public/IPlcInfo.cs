/*
 * What a PLC tells about itself without a session: host name, model, firmware version, the status
 * of its application (IsRunning when it is "start") and its modification.
 */
namespace PlcCommunicationLibrary.Public;

public interface IPlcInfo
{
    string Hostname { get; }
    string Model { get; }
    string FirmwareVersion { get; }
    string ApplicationStatus { get; }
    bool IsRunning { get; }
    string Modification { get; }
}
