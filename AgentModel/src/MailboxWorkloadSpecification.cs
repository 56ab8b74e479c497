/*
 * Decides whether a mailbox workload breaches a queue-count limit.
 */
namespace AgentModel
{
    internal sealed class MailboxWorkloadSpecification : ISpecification<MailboxWorkload>
    {
        private readonly int _inputQueueCountLimit;

        internal MailboxWorkloadSpecification(int inputQueueCountLimit)
        {
            _inputQueueCountLimit = inputQueueCountLimit;
        }
        
        public bool IsSatisfied(MailboxWorkload workload)
        {
            // Both checks must pass: with a limit of 10 and a maximum of 12, a count of 11 meets
            // the limit but is not overloaded, so the result is false.
            return workload.CurrentInputQueueCount >= _inputQueueCountLimit && workload.IsOverloaded;
        }
    }
}
