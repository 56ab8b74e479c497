// ReSharper disable once CheckNamespace

namespace AgentModel.Implementations.Saga;

public enum StepStatuses
{
    /// <summary>
    /// Idle is zero, matching what StepStatus returns for steps it has never seen.
    /// </summary>
    Idle = 0,
    Completed,
    Failed
}
