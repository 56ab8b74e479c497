using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;

/// <summary>
/// Отладочная информация по пользовательской задаче контроллера
/// </summary>
public class UserTaskInfo
{
    /// <summary>
    /// ID задачи, в рамках контроллера уникален
    /// </summary>
    public required int Id { get; init; }

    /// <summary>
    /// Имя задачи в контроллере, не уникален, но имеет смысл
    /// </summary>
    public required string TaskName { get; init; }

    /// <summary>
    /// По какой причине остановлена
    /// </summary>
    [JsonConverter(typeof(JsonNumberEnumConverter<StopReason>))]
    public required StopReason ReasonOfStop { get; init; }

    /// <summary>
    /// В каком фрейме (точке программы) находимся. В этом фрейме можно читать\записывать переменные
    /// </summary>
    public IReadOnlyCollection<FrameInfo>? Frames { get; init; }
}
