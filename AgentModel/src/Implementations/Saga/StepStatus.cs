// ReSharper disable once CheckNamespace

using System.Collections.Generic;

namespace AgentModel.Implementations.Saga;

public sealed class StepStatus
{
    private readonly Dictionary<string, StepStatuses> _statuses = new();

    public StepStatuses this[string stepName]
    {
        // A step never assigned a status reads as Idle, so callers need not seed an entry for
        // every step.
        get => _statuses.GetValueOrDefault(stepName, StepStatuses.Idle);
        set => _statuses[stepName] = value;
    }
}
