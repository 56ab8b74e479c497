/*
 * Wraps the native CsDev library for managed code: finding controllers over TCP or serial RTU,
 * reading and writing their JSON configuration, converting PRG files and rebooting. Every
 * operation comes as a TCP and an RTU pair, and each forwards to the matching CsDevNative entry
 * point. Methods returning int pass the native status code back unchanged, while methods returning
 * a string throw CsDevException on a nonzero status. Strings produced by the native side are
 * copied into managed memory before they are released with csdev_free_device_config_json.
 */
using System.Linq;
using System.Runtime.InteropServices;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.Application;

public partial class CsDevWrapper : ICsDevWrapper
{
    /// <summary>
    /// PidVid values accepted by IsJalmenexPort, matched by exact, case-sensitive string comparison.
    /// </summary>
    private readonly string[] _jalmenexPidVids =
    [
        "28E9018A", "0483374B", "04835740",
        "04835741"
    ];

    public CsDevWrapper()
    {
        // Sets CsDevLogger to the ALL level each time an instance is created.
        CsDevLogger.SetLogLevel(CsDevLogLevel.ALL);
    }

    public int FindDeviceTcp(string ipAddress, int port, out CsDevTcp devTcp)
    {
        // The struct is set with Create before it is passed by ref, so the caller always gets a
        // value, even when the returned status signals failure.
        devTcp = CsDevTcp.Create();
        return CsDevNative.csdev_find_dev_tcp(ipAddress, port, ref devTcp);
    }

    public int FindDeviceRtu(string serialPort, int baud, byte parity, int dataBit, int stopBit, int slaveId,
        out CsDevRtu devRtu)
    {
        devRtu = CsDevRtu.Create();

        return CsDevNative.csdev_find_dev_rtu(serialPort, baud, parity, dataBit, stopBit, slaveId, ref devRtu);
    }

    public string GetDeviceConfigTcp(CsDevTcp device, string password)
    {
        var resultPtr = CsDevNative.csdev_read_device_config_json_tcp(device, password, out var result);
        // The status is checked before the pointer is read, so on failure no text is decoded.
        if (result != 0)
            throw new CsDevException(ExceptionMessages.ReadDeviceConfigException, result);

        try
        {
            return PtrToUtf8String(resultPtr);
        }
        finally
        {
            // Freed only after the managed copy exists, so the returned string does not depend on
            // native memory.
            CsDevNative.csdev_free_device_config_json(resultPtr);
        }
    }

    public string GetDeviceConfigUsb(CsDevRtu device, string password)
    {
        var resultPtr = CsDevNative.csdev_read_device_config_json_rtu(device, password, out int result);
        if (result != 0)
            throw new CsDevException(ExceptionMessages.ReadDeviceConfigException, result);

        try
        {
            return PtrToUtf8String(resultPtr);
        }
        finally
        {
            CsDevNative.csdev_free_device_config_json(resultPtr);
        }
    }

    public bool IsTcpDeviceOnline(CsDevTcp devTcp) => CsDevNative.csdev_tcp_is_online(devTcp);

    public bool IsRtuDeviceOnline(CsDevRtu devRtu)
    {
        return CsDevNative.csdev_rtu_is_online(devRtu);
    }

    public int ApplyDeviceConfigFromJsonTcp(CsDevTcp devTcp, string deviceConfigJson)
    {
        return CsDevNative.csdev_apply_device_config_from_json_string_tcp(devTcp, deviceConfigJson);
    }

    public int ApplyDeviceConfigFromJsonRtu(CsDevRtu devRtu, string deviceConfigJson)
    {
        return CsDevNative.csdev_apply_device_config_from_json_string_rtu(devRtu, deviceConfigJson);
    }

    public int WriteDeviceParameterFromJsonTcp(CsDevTcp devTcp, string parameterJson)
    {
        return CsDevNative.csdev_write_device_config_parameter_json_tcp(devTcp, parameterJson);
    }

    public int WriteDeviceParameterFromJsonRtu(CsDevRtu devRtu, string parameterJson)
    {
        return CsDevNative.csdev_write_device_config_parameter_json_rtu(devRtu, parameterJson);
    }

    public string ReadDeviceParameterFromJsonTcp(CsDevTcp devTcp, string parametersJson)
    {
        // The request JSON goes to native code as a NUL-terminated UTF-8 buffer that this method
        // allocates and must free.
        var parametersPtr = Marshal.StringToCoTaskMemUTF8(parametersJson);
        try
        {
            var resultPtr =
                CsDevNative.csdev_read_all_device_config_parameters_json_tcp(devTcp, parametersPtr, out int result);
            if (result != 0)
                throw new CsDevException("Не удалось прочитать параметры конфигурации устройства", result);

            try
            {
                // Decoded as UTF-8 like the whole-config readers, but a zero pointer yields an empty
                // string instead of null.
                return MarshalPtrToString(resultPtr);
            }
            finally
            {
                CsDevNative.csdev_free_device_config_json(resultPtr);
            }
        }
        finally
        {
            // The outer finally runs after the native result has been freed, and it also runs when
            // the status check throws.
            Marshal.FreeCoTaskMem(parametersPtr);
        }
    }

    public string ReadDeviceParameterFromJsonRtu(CsDevRtu devRtu, string parametersJson)
    {
        // Same ownership and order as the TCP variant: input buffer allocated here, native result
        // freed first, input buffer last.
        var parametersPtr = Marshal.StringToCoTaskMemUTF8(parametersJson);

        try
        {
            var resultPtr =
                CsDevNative.csdev_read_all_device_config_parameters_json_rtu(devRtu, parametersPtr, out int result);
            if (result != 0)
                throw new CsDevException("Не удалось прочитать параметры конфигурации устройства", result);

            try
            {
                return MarshalPtrToString(resultPtr);
            }
            finally
            {
                CsDevNative.csdev_free_device_config_json(resultPtr);
            }
        }
        finally
        {
            Marshal.FreeCoTaskMem(parametersPtr);
        }
    }

    public string ConvertLocalPrgFileToJson(string path)
    {
        var resultPtr =
            CsDevNative.csdev_convert_local_prg_file_to_json(path, out int result);
        if (result != 0)
            throw new CsDevException("Не удалось конвертировать PRG файл в JSON", result);

        try
        {
            return PtrToUtf8String(resultPtr);
        }
        finally
        {
            CsDevNative.csdev_free_device_config_json(resultPtr);
        }
    }

    public int RebootDeviceTcp(CsDevTcp devTcp, string password)
    {
        return CsDevNative.csdev_reboot_tcp(devTcp, password);
    }

    public int RebootDeviceRtu(CsDevRtu devRtu, string password)
    {
        return CsDevNative.csdev_reboot_rtu(devRtu, password);
    }

    /// <summary>
    /// Scans for the terminating zero byte, copies that many bytes and decodes them as UTF-8. Three
    /// bytes before the zero give len 3 and a 3-byte copy. A zero pointer returns null.
    /// </summary>
    private string? PtrToUtf8String(nint ptr)
    {
        if (ptr == IntPtr.Zero) return null;

        int len = 0;
        while (Marshal.ReadByte(ptr, len) != 0) len++;

        var buffer = new byte[len];
        Marshal.Copy(ptr, buffer, 0, len);

        return System.Text.Encoding.UTF8.GetString(buffer);
    }

    private static string MarshalPtrToString(nint ptr)
    {
        if (ptr == IntPtr.Zero)
        {
            return string.Empty;
        }

        // A null from the marshaller is also turned into an empty string.
        return Marshal.PtrToStringUTF8(ptr) ?? string.Empty;
    }

    private bool IsJalmenexPort(ComPortInfo port)
    {
        // A port with no PidVid never matches.
        return port.PidVid != null && _jalmenexPidVids.Contains(port.PidVid);
    }
}
