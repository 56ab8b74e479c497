/*
 * Lists the serial ports of the operating system whose USB vendor and product ids (PidVid, written
 * as the 4-digit vendor id followed by the 4-digit product id, e.g. "28E9018A") are those of the
 * switches and controllers this editor configures. The USB ids of a port come from the USB device
 * tree of sysfs on Linux and from the USB enumeration key of the registry on Windows; a port whose
 * ids cannot be found (a built-in port, another system) is not listed.
 */
using System.IO.Ports;
using ConfigurationEditor.Application.Services;
using Microsoft.Win32;

namespace ConfigurationEditor.Application;

public partial class CsDevWrapper
{
    public IReadOnlyList<ComPortInfo> GetAvailableJalmenexUsbDevices()
    {
        var ports = new List<ComPortInfo>();
        foreach (var portPath in SerialPort.GetPortNames().Distinct().Order())
        {
            var port = OperatingSystem.IsWindows() ? DescribeWindowsPort(portPath) : DescribeSysfsPort(portPath);
            if (IsJalmenexPort(port))
                ports.Add(port);
        }

        return ports;
    }

    /// <summary>
    /// /dev/ttyACM0 → /sys/class/tty/ttyACM0/device, then up to the USB device folder that holds
    /// idVendor and idProduct.
    /// </summary>
    private static ComPortInfo DescribeSysfsPort(string portPath)
    {
        var name = Path.GetFileName(portPath);
        try
        {
            var deviceLink = new DirectoryInfo(Path.Combine("/sys/class/tty", name, "device"));
            var folder = deviceLink.Exists ? new DirectoryInfo(deviceLink.ResolveLinkTarget(true)?.FullName ?? deviceLink.FullName) : null;
            while (folder is not null && !File.Exists(Path.Combine(folder.FullName, "idVendor")))
                folder = folder.Parent;

            if (folder is null)
                return new ComPortInfo(name, portPath);

            string? Read(string file) => File.Exists(Path.Combine(folder.FullName, file))
                ? File.ReadAllText(Path.Combine(folder.FullName, file)).Trim()
                : null;

            return new ComPortInfo(name, portPath,
                Description: Read("product"),
                Manufacturer: Read("manufacturer"),
                DeviceId: folder.FullName,
                PidVid: (Read("idVendor") + Read("idProduct")).ToUpperInvariant());
        }
        catch (Exception)
        {
            return new ComPortInfo(name, portPath);
        }
    }

    /// <summary>
    /// Looks for HKLM\SYSTEM\CurrentControlSet\Enum\USB\VID_xxxx&amp;PID_yyyy...\&lt;instance&gt;
    /// whose "Device Parameters" name this port.
    /// </summary>
    private static ComPortInfo DescribeWindowsPort(string portName)
    {
        if (!OperatingSystem.IsWindows())
            return new ComPortInfo(portName, portName);

        try
        {
            using var usb = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB");
            foreach (var idsKeyName in usb?.GetSubKeyNames() ?? [])
            {
                using var idsKey = usb!.OpenSubKey(idsKeyName);
                foreach (var instanceName in idsKey?.GetSubKeyNames() ?? [])
                {
                    using var instance = idsKey!.OpenSubKey(instanceName);
                    using var parameters = instance?.OpenSubKey("Device Parameters");
                    if (!string.Equals(parameters?.GetValue("PortName") as string, portName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var ids = idsKeyName.ToUpperInvariant();
                    var vid = ids.IndexOf("VID_", StringComparison.Ordinal);
                    var pid = ids.IndexOf("PID_", StringComparison.Ordinal);
                    return new ComPortInfo(portName, portName,
                        Description: instance!.GetValue("FriendlyName") as string,
                        Manufacturer: instance.GetValue("Mfg") as string,
                        DeviceId: $@"USB\{idsKeyName}\{instanceName}",
                        PidVid: vid >= 0 && pid >= 0 && vid + 8 <= ids.Length && pid + 8 <= ids.Length
                            ? ids.Substring(vid + 4, 4) + ids.Substring(pid + 4, 4)
                            : null);
                }
            }
        }
        catch (Exception)
        {
        }

        return new ComPortInfo(portName, portName);
    }
}
