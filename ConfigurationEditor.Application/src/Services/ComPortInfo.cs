/*
 * Describes one serial port: its display name, path and optional hardware details such as PidVid.
 */
namespace ConfigurationEditor.Application.Services;

public sealed record ComPortInfo(
    string DisplayName,
    string PortPath,
    string? Description = null,
    string? Manufacturer = null,
    string? DeviceId = null,
    string? PidVid = null);
