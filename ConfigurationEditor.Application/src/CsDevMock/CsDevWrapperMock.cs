/*
 * Simulates the device library in memory. Test code registers fake TCP devices keyed by IP address
 * and serial devices keyed by port name, each with a state holding an online flag and its
 * configuration JSON. Most calls first block the calling thread for their configured delay, then
 * look up the state by address and act only if the device is online. Writes change the stored JSON
 * and later reads return it, and a TCP reboot can move a device to a new IP taken from its stored
 * configuration.
 */
using System.Text;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.Application.CsDevMock;

/// <summary>
/// Mock implementation of ICsDevWrapper for testing without real hardware
/// </summary>
public class CsDevWrapperMock : ICsDevWrapper
{
    /// <summary>
    /// Code returned by the find calls when no online device matches; success is always 0. Write,
    /// apply and reboot failures return 1 regardless of this value.
    /// </summary>
    private readonly byte _defaultReturnCode;
    /// <summary>
    /// Keyed by the IP string; lookups recover the same key from a device's IP bytes by ASCII
    /// decoding and trimming trailing zero bytes.
    /// </summary>
    private readonly Dictionary<string, MockDeviceState> _tcpDevices = new();
    /// <summary>
    /// Keyed by serial port name as stored in CsDevRtu.SerialPort.
    /// </summary>
    private readonly Dictionary<string, MockDeviceState> _rtuDevices = new();
    
    /// <summary>
    /// Configurable delay for FindDevice operations (default: 500ms)
    /// </summary>
    public TimeSpan FindDeviceDelay { get; set; } = TimeSpan.FromMilliseconds(500);
    
    /// <summary>
    /// Configurable delay for ReadConfig operations (default: 500ms)
    /// </summary>
    public TimeSpan ReadConfigDelay { get; set; } = TimeSpan.FromMilliseconds(500);
    
    /// <summary>
    /// Configurable delay for WriteParameter operations (default: 200ms)
    /// </summary>
    public TimeSpan WriteParameterDelay { get; set; } = TimeSpan.FromMilliseconds(200);
    
    /// <summary>
    /// Configurable delay for Ping operations (default: 100ms)
    /// </summary>
    public TimeSpan PingDelay { get; set; } = TimeSpan.FromMilliseconds(100);
    
    /// <summary>
    /// Configurable delay for Reboot operations (default: 2 seconds)
    /// </summary>
    public TimeSpan RebootDelay { get; set; } = TimeSpan.FromSeconds(2);

    public CsDevWrapperMock(byte defaultReturnCode = 0x01)
    {
        _defaultReturnCode = defaultReturnCode;
    }

    private bool TryGetTcpDevice(string ipAddress, out MockDeviceState state)
    {
        lock (_tcpDevices)
            return _tcpDevices.TryGetValue(ipAddress, out state);
    }

    /// <summary>
    /// Add a mock TCP device to the mock wrapper
    /// </summary>
    public void AddDevice(
        string ipAddress, 
        string name, 
        string firmwareVersion, 
        string factoryNumber,
        DeviceAlgorithm algo)
    {
        // The state must exist before its JSON is generated, because
        // DeviceParametersMock.GetConfigJson builds the configuration from the state. Adding a
        // second device with the same IP replaces the first.
        var device = CreateDevice(ipAddress, name, firmwareVersion, factoryNumber, algo);
        var state = new MockDeviceState 
        { 
            Device = device, 
            IsOnline = true,
            CurrentIpAddress = ipAddress
        };
        state.ParametersJson = DeviceParametersMock.GetConfigJson(state);
        lock (_tcpDevices) _tcpDevices[ipAddress] = state;
    }

    /// <summary>
    /// Add a mock RTU device to the mock wrapper
    /// </summary>
    public void AddRtuDevice(
        string comPort, 
        string name, 
        string firmwareVersion, 
        string factoryNumber,
        DeviceAlgorithm algo)
    {
        // Same order as for TCP devices; a device added on a port already in use replaces the
        // earlier one.
        var device = CreateRtuDevice(comPort, name, firmwareVersion, factoryNumber, algo);
        var state = new MockDeviceState 
        { 
            RtuDevice = device, 
            Device = new CsDevTcp { Info = device.Info }, // identity that DeviceParametersMock.GetConfigJson reads
            IsOnline = true,
            CurrentComPort = comPort
        };
        state.ParametersJson = DeviceParametersMock.GetConfigJson(state);
        _rtuDevices[comPort] = state;
    }

    /// <summary>
    /// Simulate a device going offline
    /// </summary>
    public void SetDeviceOffline(string ipAddress)
    {
        // Only TCP devices can be toggled here, and an unknown IP is ignored without error.
        if (TryGetTcpDevice(ipAddress, out var state))
        {
            state.IsOnline = false;
        }
    }

    /// <summary>
    /// Simulate a device coming back online
    /// </summary>
    public void SetDeviceOnline(string ipAddress)
    {
        if (TryGetTcpDevice(ipAddress, out var state))
        {
            state.IsOnline = true;
        }
    }

    /// <summary>
    /// Clear all mock devices
    /// </summary>
    public void ClearDevices()
    {
        lock (_tcpDevices) _tcpDevices.Clear();
        _rtuDevices.Clear();
    }

    public static CsDevTcp CreateDevice(
        string ipAddress, 
        string name, 
        string firmwareVersion, 
        string factoryNumber,
        DeviceAlgorithm algo)
    {
        // A null algorithm gets fixed placeholder descriptor strings, so the device info always
        // has an algorithm.
        var csAlgo = algo is null
            ? new CsDevAlgo
            {
                NameBytes = "MockAlgo".ToByteArray(32),
                GroupBytes = "MockGroup".ToByteArray(32),
                NumberBytes = "001".ToByteArray(32),
                VersionBytes = "1.0".ToByteArray(32)
            }
            : new CsDevAlgo
            {
                NameBytes = algo.Name.ToByteArray(32),
                GroupBytes = algo.Group.ToByteArray(32),
                NumberBytes = algo.Number.ToByteArray(32),
                VersionBytes = algo.Version.ToByteArray(32)
            };

        // The IP string doubles as the device id, so two mock devices share an id only if they
        // share an IP.
        var info = new CsDevInfo
        {
            NameBytes = name.ToByteArray(32),
            FirmwareVersionBytes = firmwareVersion.ToByteArray(32),
            FactoryNumberBytes = factoryNumber.ToByteArray(32),
            IdBytes = (ipAddress ?? "").ToByteArray(64),
            Algorithm = csAlgo,
            HasPassword = 0
        };

        var ipBytes = new byte[16];
        var ipStrBytes = Encoding.ASCII.GetBytes(ipAddress);
        Array.Copy(ipStrBytes, ipBytes, Math.Min(ipStrBytes.Length, 16));

        return new CsDevTcp
        {
            IpAddressBytes = ipBytes,
            Port = 502,
            Info = info
        };
    }

    public static CsDevRtu CreateRtuDevice(
        string comPort, 
        string name, 
        string firmwareVersion, 
        string factoryNumber,
        DeviceAlgorithm algo)
    {
        var csAlgo = algo is null
            ? new CsDevAlgo
            {
                NameBytes = "MockAlgo".ToByteArray(32),
                GroupBytes = "MockGroup".ToByteArray(32),
                NumberBytes = "001".ToByteArray(32),
                VersionBytes = "1.0".ToByteArray(32)
            }
            : new CsDevAlgo
            {
                NameBytes = algo.Name.ToByteArray(32),
                GroupBytes = algo.Group.ToByteArray(32),
                NumberBytes = algo.Number.ToByteArray(32),
                VersionBytes = algo.Version.ToByteArray(32)
            };

        // Uses the port name as the device id, matching the TCP factory's use of the IP.
        var info = new CsDevInfo
        {
            NameBytes = name.ToByteArray(32),
            FirmwareVersionBytes = firmwareVersion.ToByteArray(32),
            FactoryNumberBytes = factoryNumber.ToByteArray(32),
            IdBytes = (comPort ?? "").ToByteArray(64),
            Algorithm = csAlgo,
            HasPassword = 0
        };

        return new CsDevRtu
        {
            SerialPort = comPort,
            Baud = 115200,
            Parity = 0,
            DataBit = 8,
            StopBit = 1,
            SlaveId = 1,
            Info = info
        };
    }

    /// <summary>
    /// The port argument is ignored; only the IP selects the device. An offline device yields the
    /// same result as an unknown one: a default struct and the default return code.
    /// </summary>
    public int FindDeviceTcp(string ipAddress, int port, out CsDevTcp devTcp)
    {
        // Simulate network delay
        Task.Delay(FindDeviceDelay).Wait();
        
        if (TryGetTcpDevice(ipAddress, out var state) && state.IsOnline)
        {
            devTcp = state.Device;
            return 0;
        }

        devTcp = default;
        return _defaultReturnCode;
    }

    /// <summary>
    /// Only the port name selects the device; the baud, parity, data bits, stop bits and slave id
    /// arguments are ignored.
    /// </summary>
    public int FindDeviceRtu(string serialPort, int baud, byte parity, int dataBit, int stopBit, int slaveId, out CsDevRtu devRtu)
    {
        // Simulate hardware delay
        Task.Delay(FindDeviceDelay).Wait();
        
        if (_rtuDevices.TryGetValue(serialPort, out var state) && state.IsOnline)
        {
            devRtu = state.RtuDevice;
            return 0;
        }

        devRtu = default;
        return _defaultReturnCode;
    }

    /// <summary>
    /// Lists every registered serial device, online or not. The first two fields come from the
    /// dictionary key and CurrentComPort, which are equal as added, and the remaining fields are
    /// null.
    /// </summary>
    public IReadOnlyList<ComPortInfo> GetAvailableJalmenexUsbDevices()
    {
        var result = new List<ComPortInfo>();
        
        foreach (var kvp in _rtuDevices)
        {
            var comPort = new ComPortInfo(
                kvp.Key,
                kvp.Value.CurrentComPort,
                null,
                null,
                null,
                null
            );
            result.Add(comPort);
        }
        
        return result;
    }

    /// <summary>
    /// The password is ignored. An unknown or offline device yields the empty JSON object "{}"
    /// rather than an error code.
    /// </summary>
    public string GetDeviceConfigTcp(CsDevTcp device, string password)
    {
        // Simulate delay
        Task.Delay(ReadConfigDelay).Wait();
        
        var ipAddress = Encoding.ASCII.GetString(device.IpAddressBytes).TrimEnd('\0');
        
        if (TryGetTcpDevice(ipAddress, out var state) && state.IsOnline)
        {
            return state.ParametersJson;
        }
        
        return "{}";
    }

    public string GetDeviceConfigUsb(CsDevRtu device, string password)
    {
        Task.Delay(ReadConfigDelay).Wait();
        
        if (_rtuDevices.TryGetValue(device.SerialPort, out var state) && state.IsOnline)
        {
            return state.ParametersJson;
        }
        
        return "{}";
    }

    /// <summary>
    /// Blocks for PingDelay, then reports whether a device is registered under the decoded IP and
    /// marked online.
    /// </summary>
    public bool IsTcpDeviceOnline(CsDevTcp devTcp)
    {
        Task.Delay(PingDelay).Wait();
        
        var ipAddress = Encoding.ASCII.GetString(devTcp.IpAddressBytes).TrimEnd('\0');
        return TryGetTcpDevice(ipAddress, out var state) && state.IsOnline;
    }

    public bool IsRtuDeviceOnline(CsDevRtu devRtu)
    {
        Task.Delay(PingDelay).Wait();
        
        return _rtuDevices.TryGetValue(devRtu.SerialPort, out var state) && state.IsOnline;
    }

    /// <summary>
    /// Passes the partial JSON to the state's UpdateParameter, so the change shows in the next read
    /// of the whole configuration.
    /// </summary>
    public int WriteDeviceParameterFromJsonTcp(CsDevTcp devTcp, string parameterJson)
    {
        Task.Delay(WriteParameterDelay).Wait();
        
        var ipAddress = Encoding.ASCII.GetString(devTcp.IpAddressBytes).TrimEnd('\0');
        
        if (TryGetTcpDevice(ipAddress, out var state) && state.IsOnline)
        {
            state.UpdateParameter(parameterJson);
            return 0;
        }
        
        return 1;
    }

    public int WriteDeviceParameterFromJsonRtu(CsDevRtu devRtu, string parameterJson)
    {
        Task.Delay(WriteParameterDelay).Wait();
        
        if (_rtuDevices.TryGetValue(devRtu.SerialPort, out var state) && state.IsOnline)
        {
            state.UpdateParameter(parameterJson);
            return 0;
        }
        
        return 1;
    }

    /// <summary>
    /// Replaces the stored JSON wholesale without parsing it, and later reads return exactly this
    /// text.
    /// </summary>
    public int ApplyDeviceConfigFromJsonTcp(CsDevTcp devTcp, string deviceConfigJson)
    {
        Task.Delay(WriteParameterDelay).Wait();
        
        var ipAddress = Encoding.ASCII.GetString(devTcp.IpAddressBytes).TrimEnd('\0');
        
        if (TryGetTcpDevice(ipAddress, out var state) && state.IsOnline)
        {
            // ApplyDeviceConfigFromJsonTcp replaces entire config
            state.ParametersJson = deviceConfigJson;
            return 0;
        }
        
        return 1;
    }

    public int ApplyDeviceConfigFromJsonRtu(CsDevRtu devRtu, string deviceConfigJson)
    {
        Task.Delay(WriteParameterDelay).Wait();
        
        if (_rtuDevices.TryGetValue(devRtu.SerialPort, out var state) && state.IsOnline)
        {
            state.ParametersJson = deviceConfigJson;
            return 0;
        }
        
        return 1;
    }

    /// <summary>
    /// The requested parameter list is ignored, and the whole stored configuration is returned
    /// instead.
    /// </summary>
    public string ReadDeviceParameterFromJsonTcp(CsDevTcp devTcp, string parametersJson)
    {
        // Simulate delay
        Task.Delay(ReadConfigDelay).Wait();
        
        var ipAddress = Encoding.ASCII.GetString(devTcp.IpAddressBytes).TrimEnd('\0');
        
        if (TryGetTcpDevice(ipAddress, out var state) && state.IsOnline)
        {
            return state.ParametersJson;
        }
        
        return "{}";
    }

    public string ReadDeviceParameterFromJsonRtu(CsDevRtu devRtu, string parametersJson)
    {
        // Simulate delay
        Task.Delay(ReadConfigDelay).Wait();
        
        if (_rtuDevices.TryGetValue(devRtu.SerialPort, out var state) && state.IsOnline)
        {
            return state.ParametersJson;
        }
        
        return "{}";
    }

    /// <summary>
    /// Returns 0 at once and reboots in the background. During RebootDelay the device reports
    /// offline, so find, read, write and ping calls fail until the task finishes.
    /// </summary>
    public int RebootDeviceTcp(CsDevTcp devTcp, string password)
    {
        var ipAddress = Encoding.ASCII.GetString(devTcp.IpAddressBytes).TrimEnd('\0');
        
        if (!TryGetTcpDevice(ipAddress, out var state) || !state.IsOnline)
            return 1;

        state.IsOnline = false;
        _ = Task.Run(async () =>
        {
            await Task.Delay(RebootDelay);
            
            // If the stored configuration now names a different IP, the entry is re-keyed and the
            // old IP stops resolving. A new CsDevTcp with the new IP bytes, same port and same
            // info is stored under the new key, so callers holding the old struct must find the
            // device again.
            var newIp = state.ExtractNewIpAddress();
            if (!string.IsNullOrEmpty(newIp) && newIp != ipAddress)
            {
                lock (_tcpDevices) _tcpDevices.Remove(ipAddress);

                var ipBytes = new byte[16];
                var ipStrBytes = Encoding.ASCII.GetBytes(newIp);
                Array.Copy(ipStrBytes, ipBytes, Math.Min(ipStrBytes.Length, 16));

                var updatedDevice = new CsDevTcp
                {
                    IpAddressBytes = ipBytes,
                    Port = state.Device.Port,
                    Info = state.Device.Info
                };

                state.Device = updatedDevice;
                state.CurrentIpAddress = newIp;
                lock (_tcpDevices) _tcpDevices[newIp] = state;
            }

            // Comes back online whether or not the IP changed.
            state.IsOnline = true;
        });

        return 0;
    }

    /// <summary>
    /// Same background reboot as for TCP, except the port name never changes.
    /// </summary>
    public int RebootDeviceRtu(CsDevRtu devRtu, string password)
    {
        if (!_rtuDevices.TryGetValue(devRtu.SerialPort, out var state) || !state.IsOnline)
            return 1;

        state.IsOnline = false;
        _ = Task.Run(async () =>
        {
            await Task.Delay(RebootDelay);
            
            state.IsOnline = true;
        });

        return 0;
    }
    
    /// <summary>
    /// Waits one second, ignores the path and returns the generated configuration of a fresh serial
    /// device on port "1". That device is never added to the registered devices, so it cannot be
    /// found or pinged afterwards.
    /// </summary>
    public string ConvertLocalPrgFileToJson(string path)
    {
        Task.Delay(TimeSpan.FromSeconds(1)).Wait();

        var newDevice = CreateRtuDevice("1", "NewDevice", "1.0", "1", new DeviceAlgorithm("NewDevice", "Group", "1", "2"));
        var state = new MockDeviceState
        {
            RtuDevice = newDevice,
            Device = new CsDevTcp { Info = newDevice.Info }, // identity that DeviceParametersMock.GetConfigJson reads
            IsOnline = true,
            CurrentComPort = "1",
        };
        state.ParametersJson = DeviceParametersMock.GetConfigJson(state);
        return state.ParametersJson;
    }
}
