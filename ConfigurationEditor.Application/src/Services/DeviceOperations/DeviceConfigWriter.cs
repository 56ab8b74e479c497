/*
 * Writes parameters to a device one at a time through the native driver. Each parameter is
 * serialized alone as JSON and sent through the TCP or RTU entry point. A non-zero status or an
 * exception marks that parameter as failed and is logged, and the loop moves on to the next
 * parameter. At the end a summary and the joined error list are logged, and the result is true
 * only when every write succeeded.
 */
using AgentModel.Contract;
using DeviceConfigModel;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.Mapping;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ConfigurationEditor.Application.Services.DeviceOperations;

public class DeviceConfigWriter : IDeviceConfigWriter
{
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ICsDevWrapper _csDevWrapper;
    private readonly JsonSerializerOptions _jsonOptions;

    public DeviceConfigWriter(IAgent<LogMessage> logAgent, ICsDevWrapper csDevWrapper)
    {
        _logAgent = logAgent;
        _csDevWrapper = csDevWrapper;
        // Unlike the reader's options, null properties are left out of the JSON sent to the
        // driver.
        _jsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = false,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = false
        };
    }

    public async Task<bool> WriteConfigAsync(DeviceAggregate device, List<Parameter> parameters, CancellationToken ct = default)
    {
        return await Task.Run(async () =>
        {
            ct.ThrowIfCancellationRequested();
            // A null or empty list is logged and counts as a failure, not as a write of nothing.
            if (parameters == null || parameters.Count == 0)
            {
                await _logAgent.Send(new LogMessage($"Нет параметров для записи на устройство {device.ComponentUId}"));
                return false;
            }

            var successCount = 0;
            var failureCount = 0;
            var errors = new List<string>();

            // One driver call per parameter means one bad parameter does not stop the rest: five
            // parameters with one status -3 give "4 success, 1 failed out of 5 total" and return
            // false.
            foreach (var parameter in parameters)
            {
                try
                {
                    // Проверка отмены перед каждой записью параметра
                    ct.ThrowIfCancellationRequested();

                    // Конвертируем параметр в JSON
                    var parameterModel = parameter.MapSingleParameterToJson();
                    var configJson = JsonSerializer.Serialize(parameterModel, _jsonOptions);

                    // Синхронный вызов драйвера — запись выполняется синхронно в потоке
                    int status;
                    if (device.ConnectionType == DeviceCommunication.ConnectionType.TCP)
                    {
                        status = _csDevWrapper.WriteDeviceParameterFromJsonTcp(device.ToNativeTcp(), configJson);
                    }
                    else
                    {
                        status = _csDevWrapper.WriteDeviceParameterFromJsonRtu(device.ToNativeRtu(), configJson);
                    }

                    // A cancellation seen here skips counting a write the driver already finished,
                    // so the logged Written figure can be one lower than what reached the device.
                    ct.ThrowIfCancellationRequested();

                    // Only status 0 counts as success; any other value is recorded together with
                    // the parameter's name and address.
                    if (status == 0)
                    {
                        successCount++;
                    }
                    else
                    {
                        failureCount++;
                        var errorMsg = $"Failed to write parameter '{parameter.Name}' Addr={parameter.ModbusInfo.Address}: status {status}";
                        errors.Add(errorMsg);
                        await _logAgent.Send(new LogMessage($"Device {device.ComponentUId}: {errorMsg}"));
                    }
                }
                catch (OperationCanceledException)
                {
                    // Progress so far is logged before the cancellation is passed on, and the
                    // summary below is then never logged.
                    await _logAgent.Send(new LogMessage($"Write cancelled for device {device.ComponentUId}. Written: {successCount}/{parameters.Count}"));
                    throw;
                }
                catch (Exception exc)
                {
                    failureCount++;
                    var errorMsg = $"Exception writing parameter '{parameter.Name}': {exc.Message}";
                    errors.Add(errorMsg);
                    await _logAgent.Send(new LogMessage($"Device {device.ComponentUId}: {errorMsg}"));
                }
            }

            await _logAgent.Send(new LogMessage(
                $"Device {device.ComponentUId} write completed: {successCount} success, {failureCount} failed out of {parameters.Count} total"));

            if (errors.Count > 0)
            {
                await _logAgent.Send(new LogMessage(
                    $"Device {device.ComponentUId} write errors: {string.Join("; ", errors)}"));
            }

            return failureCount == 0;
        }, ct);
    }
}
