/*
 * Chooses the device library the plug-in talks to: the native CsDev library when it can be loaded,
 * otherwise CsDevWrapperMock seeded with the simulated devices of the setting
 * "ConfigurationEditor.SimulatedDevices" (settings.json of the program). The setting's value is a
 * JSON array; an entry with IpAddress is a Modbus-TCP device, one with SerialPort a device on a
 * USB serial port:
 *   [{"IpAddress":"127.0.0.1","Name":"DI-8","FirmwareVersion":"V1.0","FactoryNumber":"100000001",
 *     "Algorithm":{"Name":"DI-8","Group":"DI","Number":"1","Version":"V1.0"}}]
 * Without the setting (or when it cannot be read) the devices of Default are used: the sample
 * device of the offline catalogue on 127.0.0.1 and on the serial port "MOCK-USB0".
 */
using System.Text.Json;
using AgentModel.Contract;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;
using DotnetApplicationSettings;

namespace ConfigurationEditor.Application.CsDevMock;

public static class SimulatedDevices
{
    public const string SettingKey = "ConfigurationEditor.SimulatedDevices";

    public sealed record SimulatedDevice
    {
        public string? IpAddress { get; init; }

        public string? SerialPort { get; init; }

        public string Name { get; init; } = string.Empty;

        public string FirmwareVersion { get; init; } = string.Empty;

        public string FactoryNumber { get; init; } = string.Empty;

        public DeviceAlgorithm? Algorithm { get; init; }
    }

    public static IReadOnlyList<SimulatedDevice> Default { get; } =
    [
        new() { IpAddress = "127.0.0.1", Name = "DI-8", FirmwareVersion = "V1.0", FactoryNumber = "100000001", Algorithm = new DeviceAlgorithm("DI-8", "DI", "1", "V1.0") },
        new() { SerialPort = "MOCK-USB0", Name = "DI-8", FirmwareVersion = "V1.0", FactoryNumber = "100000002", Algorithm = new DeviceAlgorithm("DI-8", "DI", "1", "V1.0") }
    ];

    /// <summary>
    /// The native wrapper when the library is there, else the mock with the devices of the setting.
    /// </summary>
    public static ICsDevWrapper CreateWrapper(ISettingsProvider? settings, IAgent<LogMessage> logAgent)
    {
        if (CsDevNative.IsAvailable())
            return new CsDevWrapper();

        var mock = new CsDevWrapperMock();
        var devices = Read(settings, logAgent);
        foreach (var device in devices)
        {
            var algorithm = device.Algorithm ?? new DeviceAlgorithm(device.Name, string.Empty, string.Empty, device.FirmwareVersion);
            if (!string.IsNullOrWhiteSpace(device.IpAddress))
                mock.AddDevice(device.IpAddress, device.Name, device.FirmwareVersion, device.FactoryNumber, algorithm);
            else if (!string.IsNullOrWhiteSpace(device.SerialPort))
                mock.AddRtuDevice(device.SerialPort, device.Name, device.FirmwareVersion, device.FactoryNumber, algorithm);
        }

        logAgent.Send(new LogMessage("The CsDev library is not installed: the configuration editor talks to {0} simulated device(s).", devices.Count));
        return mock;
    }

    /// <summary>
    /// The setting is read on the thread pool (the caller may be the UI thread, which the settings
    /// provider's continuations would otherwise wait for).
    /// </summary>
    public static IReadOnlyList<SimulatedDevice> Read(ISettingsProvider? settings, IAgent<LogMessage> logAgent)
    {
        if (settings is null)
            return Default;

        try
        {
            var value = Task.Run(() => settings.Load(SettingKey)).GetAwaiter().GetResult();
            return string.IsNullOrWhiteSpace(value)
                ? Default
                : JsonSerializer.Deserialize<List<SimulatedDevice>>(value, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? [];
        }
        catch (Exception exception)
        {
            logAgent.Send(new LogError(exception));
            return Default;
        }
    }
}
