// ReSharper disable once CheckNamespace
using System;

namespace AgentModel.Implementations.Saga;

public enum SagaStatus
{
    Idle = 0,
    Running,
    Compensating,
    Completed,
    Failed,
    [Obsolete("см. Compensated")]
    CompensationCompleted,
    /// <summary>
    /// Compensated shares value 5 with CompensationCompleted, so CompensationFailed is 6 and
    /// Rejected is 7.
    /// </summary>
    Compensated = CompensationCompleted,
    CompensationFailed,
    Rejected
}
