/*
 * Holds a scan's outcome and the devices found. PLCs starts empty, not null.
 */
using System.Collections.Generic;
using System.Linq;
using PlcCommunicationLibrary.Public;

namespace PlcCommunicationLibrary.Domain;

internal sealed class ScanPLCsData : IScanPlcData
{
	public ScanPLCResult ScanPLCResult { get; init; }

	public IEnumerable<IScanInfo> PLCs { get; init; } = Enumerable.Empty<IScanInfo>();
}
