/*
 * Thrown by the wrapper when a native CsDev call that returns text reports a nonzero status; Code
 * keeps that status.
 */
namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

public class CsDevException(string message, int code) : Exception(message)
{
    public int Code { get; } = code;
}
