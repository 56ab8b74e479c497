/*
 * Reads a device's configuration as JSON through the wrapper, deserializes it into DeviceConfig
 * and maps it to domain DeviceParameters. The device struct comes from the shared cache, so
 * FindDevicesService must have found the device first. The read runs on the thread pool and is
 * raced against the cancellation token. Read or parse errors are logged and give null instead of
 * an exception.
 */
using AgentModel.Contract;
using ConfigurationEditor.Application.DeviceCache;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;
using DeviceConfigModel;
using System.Linq;
using System.Text.Json;
using ConfigurationEditor.DeviceCommunication.Mapping;

namespace ConfigurationEditor.Application.Services;

public class GetDeviceConfigService : IGetDeviceConfigService
{
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ICsDevWrapper _csDevWrapper;
    private readonly IDeviceStructsCache _deviceStructsCache;
    /// <summary>
    /// Built once and reused; case-insensitive matching lets JSON property names differ in case
    /// from DeviceConfig's properties.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public GetDeviceConfigService(
        IAgent<LogMessage> logAgent,
        ICsDevWrapper csDevWrapper,
        IDeviceStructsCache deviceStructsCache)
    {
        _logAgent = logAgent;
        _csDevWrapper = csDevWrapper;
        _deviceStructsCache = deviceStructsCache;

        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }

    /// <summary>
    /// Precondition: the cache holds a TCP device with this IP address, compared ignoring case. If
    /// none matches, the default from FirstOrDefault has no TcpDevice, and reading Value throws
    /// before any task starts.
    /// </summary>
    public async Task<DeviceParameters?> GetTcpDeviceConfigAsync(string ipAddress, CancellationToken cancellationToken = default)
    {
        var device = _deviceStructsCache.GetAllDevices()
            .FirstOrDefault(x => x.TcpDevice is not null && x.TcpDevice.Value.IpAddress.Equals(ipAddress, StringComparison.InvariantCultureIgnoreCase)).TcpDevice!.Value;

        var configTask = Task.Run(async () =>
        {
            DeviceParameters? deviceParameters = null;
            try
            {
                var config = JsonSerializer.Deserialize<DeviceConfig>(_csDevWrapper.GetDeviceConfigTcp(device), _jsonOptions);
                // A JSON literal null deserializes to null, which leaves the result null without
                // any log entry.
                if (config is not null)
                    deviceParameters = DeviceConfigMapper.MapToDomain(config);

                return deviceParameters;
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so callers get null both for a failed read
                // and for a null config.
                await _logAgent.Send(new LogMessage($"Error finding TCP device at {device.IpAddress}: {ex.Message}"));
            }

            return deviceParameters;
        });
        // Cancellation only stops the wait; the read keeps running and may still log an error
        // later.
        var cancellationTask = Task.Delay(Timeout.Infinite, cancellationToken);

        if (await Task.WhenAny(configTask, cancellationTask) == cancellationTask)
            throw new OperationCanceledException(cancellationToken);

        return await configTask;
    }

    /// <summary>
    /// Same flow as GetTcpDeviceConfigAsync, but the cached device is matched on its serial port
    /// name instead of its IP address.
    /// </summary>
    public async Task<DeviceParameters?> GetUsbDeviceConfigAsync(string comPort, CancellationToken cancellationToken = default)
    {
        var device = _deviceStructsCache.GetAllDevices()
            .FirstOrDefault(x => x.RtuDevice is not null && x.RtuDevice.Value.SerialPort.Equals(comPort, StringComparison.InvariantCultureIgnoreCase)).RtuDevice!.Value;

        var configTask = Task.Run(async () =>
        {
            DeviceParameters? deviceParameters = null;
            try
            {
                var config = JsonSerializer.Deserialize<DeviceConfig>(_csDevWrapper.GetDeviceConfigUsb(device), _jsonOptions);
                if (config is not null)
                    deviceParameters = DeviceConfigMapper.MapToDomain(config);

                return deviceParameters;
            }
            catch (Exception ex)
            {
                await _logAgent.Send(new LogMessage($"Error finding USB device at {device.SerialPort}: {ex.Message}"));
            }
            
            return deviceParameters;
        });

        var cancellationTask = Task.Delay(Timeout.Infinite, cancellationToken);

        if (await Task.WhenAny(configTask, cancellationTask) == cancellationTask)
            throw new OperationCanceledException(cancellationToken);

        return await configTask;
    }
}
