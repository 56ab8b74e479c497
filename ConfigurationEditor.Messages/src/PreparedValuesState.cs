/*
 * Whether a device has parameter values prepared for writing that are not on the device yet.
 */
namespace ConfigurationEditor.Messages;

public enum PreparedValuesState
{
    NoPreparedValues,
    HasPreparedValues
}
