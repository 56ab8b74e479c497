/*
 * Device info exposed through IPlcInfo and filled from constructor arguments. IsRunning is derived
 * from the application status.
 */
using PlcCommunicationLibrary.Public;

namespace PlcCommunicationLibrary.Domain;

internal class PlcInfo : IPlcInfo
{
    public PlcInfo(string hostname,string model,string FWVersion,string applicationStatus,string modification)
    {
        Hostname = hostname;
        Model = model;
        FirmwareVersion = FWVersion;
        ApplicationStatus = applicationStatus;
        Modification = modification;
    }

    public string Hostname { get; init; }

    public string Model { get; init; }

    public string FirmwareVersion { get; init; }

    public string ApplicationStatus { get; init; }

    /// <summary>
    /// The comparison is exact and case-sensitive: "start" gives true, while "Start" or null give
    /// false.
    /// </summary>
    public bool IsRunning => ApplicationStatus == "start";

    public string Modification { get; init; }
}
