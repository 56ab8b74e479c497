/*
 * The state of the PLC's application process, sent as a number.
 */
namespace PlcCommunicationLibrary.Public.ServiceDebug;

public enum ProcessStatus
{
    Stopped = 0,
    Running = 1,
    Suspended = 2
}
