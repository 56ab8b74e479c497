// ReSharper disable once CheckNamespace

using AgentModel.Properties;
using System.Collections.Generic;
using System.Linq;
using System;

namespace AgentModel.Implementations.Saga;

public readonly struct StepIndex
{
    private readonly Dictionary<string, int> _indexes;

    internal StepIndex(IEnumerable<SagaStep> steps)
    {
        ArgumentNullException.ThrowIfNull(steps);

        // Pairs each step name with its zero-based position in the given order, e.g. steps
        // Reserve, Pay, Ship map to 0, 1, 2; a repeated or null name makes the Dictionary
        // constructor throw.
        _indexes = new Dictionary<string, int>(steps.Select((step, i) => new KeyValuePair<string, int>(step.Name, i)));
    }

    public int this[string stepName]
    {
        get
        {
            // An unknown name throws rather than yielding a default index.
            if (!_indexes.TryGetValue(stepName, out var result))
            {
                throw new InvalidOperationException(string.Format(Resources.SagaStepNotFound, stepName));
            }

            return result;
        }
    }
}
