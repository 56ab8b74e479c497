/*
 * Reads device parameters through the native driver and turns the driver's JSON reply into
 * DeviceParameters. Each public method runs the blocking driver call on a thread-pool thread and
 * picks the TCP or RTU entry point from the device's connection type. It then deserializes the
 * reply into DeviceConfig and maps it to the domain model. ReadParametersAsync first trims the
 * device's current parameter tree down to the requested Modbus addresses and sends that tree as
 * the request. Failures other than cancellation are logged and become a null result.
 */
using AgentModel.Contract;
using DeviceConfigModel;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.Mapping;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ConfigurationEditor.Application.Services.DeviceOperations;

public class DeviceConfigReader : IDeviceConfigReader
{
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ICsDevWrapper _csDevWrapper;
    /// <summary>
    /// Used both to serialize requests and to parse replies: property names are written and matched
    /// exactly as declared and case-sensitively, null properties are still written, and non-ASCII
    /// text is not escaped.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public DeviceConfigReader(IAgent<LogMessage> logAgent, ICsDevWrapper csDevWrapper)
    {
        _logAgent = logAgent;
        _csDevWrapper = csDevWrapper;
        _jsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = false,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never,
            WriteIndented = false
        };
    }

    /// <summary>
    /// Returns the full configuration, or null when the reply deserializes to null or any step
    /// throws; cancellation is the only error that reaches the caller.
    /// </summary>
    public async Task<DeviceParameters?> ReadConfigAsync(DeviceAggregate device, CancellationToken ct = default)
    {
        // Task.Run keeps the synchronous driver call off the caller's thread, and passing ct means
        // a token cancelled beforehand stops the work before it starts.
        return await Task.Run(async () =>
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                string json;

                // Чтение выполняется синхронно в потоке, но проверяем отмену после каждого этапа
                if (device.ConnectionType == DeviceCommunication.ConnectionType.TCP)
                {
                    // The driver call blocks and ct cannot interrupt it, so cancellation is
                    // noticed only after it returns.
                    json = _csDevWrapper.GetDeviceConfigTcp(device.ToNativeTcp());
                }
                else
                {
                    json = _csDevWrapper.GetDeviceConfigUsb(device.ToNativeRtu());
                }
                ct.ThrowIfCancellationRequested();

                var jsonModel = JsonSerializer.Deserialize<DeviceConfig>(json, _jsonOptions);
                if (jsonModel != null)
                {
                    return jsonModel.MapToDomain();
                }

                await _logAgent.Send(new LogMessage($"Failed to deserialize config for device {device.ComponentUId}"));
                return null;
            }
            catch (OperationCanceledException)
            {
                // Rethrown so callers can tell a cancelled read from a failed one, which returns
                // null instead.
                throw;
            }
            catch (Exception exc)
            {
                await _logAgent.Send(new LogMessage($"Error reading config from device {device.ComponentUId}: {exc.Message}"));
                return null;
            }
        }, ct);
    }

    /// <summary>
    /// The parameters argument only selects addresses. The request tree is built from
    /// device.Parameters, so a requested parameter whose address is not in that tree is not read.
    /// </summary>
    public async Task<DeviceParameters?> ReadParametersAsync(DeviceAggregate device, List<Parameter> parameters, CancellationToken ct = default)
    {
        return await Task.Run(async () =>
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                // Собираем Modbus адреса для чтения
                var modbusAddresses = new HashSet<string>(parameters.Select(p => p.ModbusInfo.Address), StringComparer.OrdinalIgnoreCase);

                // Создаем отфильтрованную конфигурацию
                var filteredDeviceParameters = FilterParametersByModbusAddresses(device.Parameters, modbusAddresses);

                // If no address matches, the request is still sent, with an empty catalogue list.
                var deviceConfig = filteredDeviceParameters.MapToJson();
                var config = JsonSerializer.Serialize(deviceConfig, _jsonOptions);

                // Выполняем запрос к драйверу
                string json = string.Empty;
                if (device.ConnectionType == DeviceCommunication.ConnectionType.TCP)
                {
                    json = _csDevWrapper.ReadDeviceParameterFromJsonTcp(device.ToNativeTcp(), config);
                }
                else
                {
                    json = _csDevWrapper.ReadDeviceParameterFromJsonRtu(device.ToNativeRtu(), config);
                }
                ct.ThrowIfCancellationRequested();

                var jsonModel = JsonSerializer.Deserialize<DeviceConfig>(json, _jsonOptions);
                if (jsonModel != null)
                {
                    return jsonModel.MapToDomain();
                }
                await _logAgent.Send(new LogMessage($"Failed to deserialize config for device {device.ComponentUId}"));
                return null;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc)
            {
                await _logAgent.Send(new LogMessage($"Error reading parameters from device {device.ComponentUId}: {exc.Message}"));
                return null;
            }
        }, ct);
    }

    /// <summary>
    /// Copies the device header fields and keeps only catalogues that hold a matching parameter
    /// somewhere in their subtree.
    /// </summary>
    private DeviceParameters FilterParametersByModbusAddresses(DeviceParameters source, HashSet<string> modbusAddresses)
    {
        var result = new DeviceParameters
        {
            DeviceName = source.DeviceName,
            FirmwareVersion = source.FirmwareVersion,
            SerialNumber = source.SerialNumber,
            HasPassword = source.HasPassword,
            DeviceId = source.DeviceId,
            Algorithm = source.Algorithm,
            Catalogues = new List<ParameterCatalogue>()
        };

        foreach (var catalogue in source.Catalogues)
        {
            var filteredCatalogue = FilterCatalogueByModbusAddresses(catalogue, modbusAddresses);
            if (filteredCatalogue != null)
            {
                result.Catalogues.Add(filteredCatalogue);
            }
        }

        return result;
    }

    private ParameterCatalogue? FilterCatalogueByModbusAddresses(ParameterCatalogue source, HashSet<string> modbusAddresses)
    {
        var filteredCatalogue = new ParameterCatalogue
        {
            Name = source.Name,
            AccessRights = source.AccessRights,
            Children = new List<ParameterCatalogue>(),
            Parameters = new List<Parameter>()
        };

        // Фильтруем параметры каталога
        foreach (var parameter in source.Parameters)
        {
            // Parameters with no address never match, even if an empty address was requested.
            if (!string.IsNullOrEmpty(parameter.ModbusInfo.Address) &&
                modbusAddresses.Contains(parameter.ModbusInfo.Address))
            {
                filteredCatalogue.Parameters.Add(parameter);
            }
        }

        // Рекурсивно фильтруем дочерние каталоги
        foreach (var childCatalogue in source.Children)
        {
            // Recursion keeps the nesting; a child whose whole subtree has no match comes back
            // null and is dropped.
            var filteredChild = FilterCatalogueByModbusAddresses(childCatalogue, modbusAddresses);
            if (filteredChild != null)
            {
                filteredCatalogue.Children.Add(filteredChild);
            }
        }

        // Null tells the caller to drop this catalogue, so empty branches never reach the request
        // JSON.
        return filteredCatalogue.Parameters.Count == 0 && filteredCatalogue.Children.Count == 0
            ? null
            : filteredCatalogue;
    }
}
