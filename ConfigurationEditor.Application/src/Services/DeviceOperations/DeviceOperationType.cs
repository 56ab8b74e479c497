/*
 * Names the kinds of operation a device service runs or schedules.
 */
namespace ConfigurationEditor.Application.Services.DeviceOperations;

internal enum DeviceOperationType
{
    ReadConfig,
    ReadRuntime,
    WriteConfig,
    Reboot,
    FactoryReset,
    LoadConfig
}
