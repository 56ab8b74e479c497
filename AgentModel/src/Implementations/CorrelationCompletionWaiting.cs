/*
 * Immutable pair of a correlation id and the CompletionWaiting it belongs to; the waiting value is
 * copied in, since both are structs.
 */
using System;

namespace AgentModel.Implementations
{
    internal readonly struct CorrelationCompletionWaiting
    {
        internal readonly Guid CorrelationId;

        internal readonly CompletionWaiting Waiting;

        internal CorrelationCompletionWaiting(Guid correlationId, CompletionWaiting waiting)
        {
            CorrelationId = correlationId;
            Waiting = waiting;
        }
    }
}
