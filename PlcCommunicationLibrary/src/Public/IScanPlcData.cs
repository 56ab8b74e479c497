/*
 * The outcome of a scan for PLCs and the PLCs it found.
 */
using PlcCommunicationLibrary.Domain;

namespace PlcCommunicationLibrary.Public;

public interface IScanPlcData
{
    ScanPLCResult ScanPLCResult { get; }
    IEnumerable<IScanInfo> PLCs { get; }
}

/// <summary>
/// One PLC found by a scan.
/// </summary>
public interface IScanInfo
{
}
