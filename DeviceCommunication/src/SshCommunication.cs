/*
 * An internal class with only an empty constructor and no state.
 */
namespace DeviceCommunication
{
    internal class SshCommunication
    {
        public SshCommunication()
        {
        }
    }
}
