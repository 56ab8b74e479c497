/*
 * Why a PLC task is stopped, sent as a number.
 */
namespace PlcCommunicationLibrary.Public.ServiceDebug;

public enum StopReason
{
    None = 0,
    BreakPoint = 1,
    Step = 2
}
