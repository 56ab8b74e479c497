/*
 * Wraps a device information reply whose payload sits under result.
 */
namespace PlcCommunicationLibrary.Domain;

internal sealed class CallGetInfo
{
    public GetInfoStatus result { get; set; }
}
