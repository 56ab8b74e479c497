/*
 * Sets how much the native CsDev library logs.
 */
namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

public enum CsDevLogLevel
{
    ALL,
    DEBUG,
    INFO,
    WARNING,
    ERROR,
    NONE
}

public static class CsDevLogger
{
    public static void SetLogLevel(CsDevLogLevel level) => CsDevNative.csdev_set_log_level((int)level);
}
