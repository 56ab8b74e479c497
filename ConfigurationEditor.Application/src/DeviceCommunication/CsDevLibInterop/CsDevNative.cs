/*
 * The entry points of the native CsDev library (CsDevLib), which talks Modbus-TCP and Modbus-RTU
 * to the configurable devices. Find calls fill the handle passed by reference; the other calls
 * take a handle by value. Calls that return text return a native pointer and put their status in
 * the out parameter; that text belongs to the library and is released with
 * csdev_free_device_config_json. Every other call returns its status (0 = success) or a bool.
 * IsAvailable tells whether the library can be loaded on this machine at all.
 */
using System.Runtime.InteropServices;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

public static class CsDevNative
{
    public const string LibraryName = "CsDevLib";

    /// <summary>
    /// True when the native library is found beside the application or on the system search path.
    /// </summary>
    public static bool IsAvailable()
    {
        if (!NativeLibrary.TryLoad(LibraryName, typeof(CsDevNative).Assembly, null, out var handle))
            return false;

        NativeLibrary.Free(handle);
        return true;
    }

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void csdev_set_log_level(int level);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int csdev_find_dev_tcp(string ipAddress, int port, ref CsDevTcp device);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int csdev_find_dev_rtu(string serialPort, int baud, byte parity, int dataBit, int stopBit,
        int slaveId, ref CsDevRtu device);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern nint csdev_read_device_config_json_tcp(CsDevTcp device, string password, out int result);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern nint csdev_read_device_config_json_rtu(CsDevRtu device, string password, out int result);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint csdev_read_all_device_config_parameters_json_tcp(CsDevTcp device, nint parametersJson,
        out int result);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint csdev_read_all_device_config_parameters_json_rtu(CsDevRtu device, nint parametersJson,
        out int result);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int csdev_write_device_config_parameter_json_tcp(CsDevTcp device, string parameterJson);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int csdev_write_device_config_parameter_json_rtu(CsDevRtu device, string parameterJson);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int csdev_apply_device_config_from_json_string_tcp(CsDevTcp device, string deviceConfigJson);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int csdev_apply_device_config_from_json_string_rtu(CsDevRtu device, string deviceConfigJson);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern nint csdev_convert_local_prg_file_to_json(string path, out int result);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int csdev_reboot_tcp(CsDevTcp device, string password);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int csdev_reboot_rtu(CsDevRtu device, string password);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool csdev_tcp_is_online(CsDevTcp device);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool csdev_rtu_is_online(CsDevRtu device);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void csdev_free_device_config_json(nint json);
}
