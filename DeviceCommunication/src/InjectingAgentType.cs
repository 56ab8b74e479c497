/*
 * Public enum naming three agent kinds; ProcessDispatcher is the default value.
 */
namespace DeviceCommunication
{
    public enum InjectingAgentType
    {
        ProcessDispatcher,
        PoolProcess,
        WriteProcess
    }
}
