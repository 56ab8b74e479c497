/*
 * Snapshot of a mailbox's queue length; it counts as overloaded only when the count is strictly
 * above the given maximum, so 11 against 10 qualifies.
 */
namespace AgentModel
{
    internal readonly struct MailboxWorkload
    {
        internal int CurrentInputQueueCount { get; }
        
        public bool IsOverloaded { get; }

        internal MailboxWorkload(int currentInputQueueCount, int inputQueueWorkloadMaxExceeding)
        {
            CurrentInputQueueCount = currentInputQueueCount;
            IsOverloaded = currentInputQueueCount > inputQueueWorkloadMaxExceeding;
        }
    }
}
