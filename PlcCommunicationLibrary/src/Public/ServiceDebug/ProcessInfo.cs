/*
 * Snapshot of the controller process: Status is read and written as a number rather than a name,
 * next to per-task details that may be absent.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;

public class ProcessInfo
{
    /// <summary>
    /// статус процесса (запущен, стоп, ...)
    /// </summary>
    [JsonConverter(typeof(JsonNumberEnumConverter<ProcessStatus>))]
    public ProcessStatus Status { get; init; }

    /// <summary>
    /// Коллекция задач
    /// </summary>
    public IReadOnlyCollection<UserTaskInfo>? Tasks { get; init; }
}
