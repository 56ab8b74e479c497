/*
 * Outcome of a device operation such as polling, reading, writing or reboot.
 */
namespace ConfigurationEditor.Application.Helpers;

/// <summary>
/// Результат операции с устройством
/// </summary>
public enum OperationResult
{
    Success,
    Failure,
    Cancelled,
    Busy
}
