/*
 * What the user may do with a catalogue or a parameter of a device configuration; the device JSON
 * names them READ_ONLY_ACCESS and READ_WRITE_ACCESS.
 */
namespace ConfigurationEditor.DeviceCommunication;

public enum AccessRights
{
    None,
    ReadOnlyAccess,
    ReadWriteAccess
}
