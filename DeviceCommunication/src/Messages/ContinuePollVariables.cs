/*
 * Carries no data; only its type distinguishes this message.
 */
namespace DeviceCommunication.Messages
{
    internal sealed class ContinuePollVariables
    {
        public ContinuePollVariables()
        {
        }
    }
}
